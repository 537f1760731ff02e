using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

// The start: plays the part of the host engine's scene and of the device. It sets the engine
// stand-in going, makes the first scene's objects, runs frames and turns typed commands into input.
public static class Program
{
	public static int Main (string[] args)
	{
		string server = null;
		string language = null;
		string prefs = Path.Combine (Directory.GetCurrentDirectory (), "player.prefs.json");
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--server")
				server = args[++i];
			else if (args[i] == "--prefs")
				prefs = args[++i];
			else if (args[i] == "--seed")
				UnityEngine.Random.InitState (int.Parse (args[++i]));
			else if (args[i] == "--language")
				language = args[++i];
		}
		Engine.ResourcesPath = Path.Combine (AppContext.BaseDirectory, "Resources");
		PlayerPrefs.FilePath = prefs;
		Scene.Build (server);
		// The device's language, as the game is told it once its scene is made.
		if (language != null)
			LocalisationManager.Instance.SetLanguage (language);
		Engine.RunFrames (2);
		// The app comes to the front, and at the end leaves it, as on a phone.
		Focus (true);

		string line;
		while ((line = Console.ReadLine ()) != null)
		{
			try
			{
				if (!Run (line.Trim ()))
					break;
			}
			catch (Exception e)
			{
				Console.WriteLine ("error: " + e.Message);
			}
		}
		Focus (false);
		PlayerPrefs.Save ();
		return 0;
	}

	// Runs one typed command; false ends the player.
	public static bool Run (string line)
	{
		string[] w = line.Split (new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (w.Length == 0 || w[0].StartsWith ("#"))
			return true;
		switch (w[0])
		{
			case "quit":
				return false;
			case "frames":
				Engine.RunFrames (int.Parse (w[1]));
				break;
			case "wait":
				Engine.RunSeconds (float.Parse (w[1], System.Globalization.CultureInfo.InvariantCulture));
				break;
			case "show":
				Console.Write (Show (w.Length > 1 ? w[1] : null));
				break;
			case "board":
				Console.Write (Scene.BoardText ());
				break;
			case "click":
				Click (w[1]);
				break;
			case "drag":
				Drag (F (w[1]), F (w[2]), F (w[3]), F (w[4]));
				break;
			case "touch":
				Drag (F (w[1]), F (w[2]), F (w[1]), F (w[2]));
				break;
			case "pinch":
				Pinch (F (w[1]), F (w[2]), F (w[3]), F (w[4]));
				break;
			case "answer":
				Answer ((AndroidDialogResult)Enum.Parse (typeof (AndroidDialogResult), w[1], true));
				break;
			case "key":
				Input.PressKey ((KeyCode)Enum.Parse (typeof (KeyCode), w[1], true));
				Engine.RunFrames (2);
				break;
			default:
				Console.WriteLine ("unknown command: " + w[0]);
				break;
		}
		return true;
	}

	static float F (string s)
	{
		return float.Parse (s, CultureInfo.InvariantCulture);
	}

	static string N (float f)
	{
		return f.ToString ("0.###", CultureInfo.InvariantCulture);
	}

	// OnApplicationFocus to every active object, as the device sends it.
	static void Focus (bool focus)
	{
		foreach (Transform t in UnityEngine.Object.FindObjectsOfType<Transform> ())
			t.gameObject.SendMessage ("OnApplicationFocus", focus, SendMessageOptions.DontRequireReceiver);
	}

	// The user presses a button of the open native rate dialog.
	static void Answer (AndroidDialogResult result)
	{
		AndroidRateUsPopUp[] open = UnityEngine.Object.FindObjectsOfType<AndroidRateUsPopUp> ();
		if (open.Length == 0)
		{
			Console.WriteLine ("no dialog open");
			return;
		}
		open[0].Answer (result);
		Engine.RunFrames (2);
	}

	// The object at PATH, found as GameObject.Find finds it, where a part "Name#n" is the n-th active
	// sibling of that name (n from 1; "Name" alone is the first).
	public static GameObject Find (string path)
	{
		string[] parts = path.TrimStart ('/').Split ('/');
		foreach (Transform first in UnityEngine.Object.FindObjectsOfType<Transform> ())
		{
			if (!parts[0].StartsWith (first.name) || path.StartsWith ("/") && first.parent != null)
				continue;
			Transform t = Part (first.parent != null ? Children (first.parent) : Roots (), parts[0]);
			if (t != first)
				continue;
			for (int i = 1; i < parts.Length && t != null; i++)
				t = Part (Children (t), parts[i]);
			if (t != null)
				return t.gameObject;
		}
		return null;
	}

	static Transform Part (Transform[] among, string part)
	{
		int hash = part.LastIndexOf ('#'), n;
		if (hash <= 0 || !int.TryParse (part.Substring (hash + 1), out n))
		{
			hash = part.Length;
			n = 1;
		}
		string name = part.Substring (0, hash);
		foreach (Transform c in among)
			if (c.name == name && c.gameObject.activeInHierarchy && --n == 0)
				return c;
		return null;
	}

	static Transform[] Children (Transform t)
	{
		Transform[] c = new Transform[t.childCount];
		for (int i = 0; i < c.Length; i++)
			c[i] = t.GetChild (i);
		return c;
	}

	static Transform[] Roots ()
	{
		return Engine.RootObjects.Select (g => g.transform).ToArray ();
	}

	// The tk2dUIItem on the object at PATH is clicked, as 2D Toolkit's UI manager delivers it.
	public static void Click (string path)
	{
		GameObject go = Find (path);
		tk2dUIItem item = go ? go.GetComponent<tk2dUIItem> () : null;
		if (!item)
		{
			Console.WriteLine ("no clickable item at " + path);
			return;
		}
		if (!item.Click ())
			Console.WriteLine ("not clickable now (hidden or greyed out): " + path);
		Engine.RunFrames (2);
	}

	// A finger (and the mouse) down at the first point, moved to the second, then up.
	public static void Drag (float x1, float y1, float x2, float y2)
	{
		Fingers (true, new[] { new Vector2 (x1, y1) }, new[] { new Vector2 (x2, y2) });
	}

	// Two fingers about (x, y), d1 apart across x, moved to d2 apart, then up.
	public static void Pinch (float x, float y, float d1, float d2)
	{
		Fingers (false, new[] { new Vector2 (x - d1 / 2f, y), new Vector2 (x + d1 / 2f, y) },
			new[] { new Vector2 (x - d2 / 2f, y), new Vector2 (x + d2 / 2f, y) });
	}

	// Fingers moved from their first points to their second over six frames, as a phone reports them:
	// Began on the first frame, Moved with its deltaPosition on each step, Ended in its own frame,
	// then no touch. The mouse, where it follows, is the first finger.
	static void Fingers (bool mouse, Vector2[] from, Vector2[] to)
	{
		const int steps = 6;
		Vector2[] at = from;
		Report (mouse, at, at, TouchPhase.Began);
		Engine.Step ();
		for (int i = 1; i <= steps; i++)
		{
			Vector2[] next = new Vector2[from.Length];
			for (int f = 0; f < from.Length; f++)
				next[f] = new Vector2 (from[f].x + (to[f].x - from[f].x) * i / steps, from[f].y + (to[f].y - from[f].y) * i / steps);
			Report (mouse, at, next, TouchPhase.Moved);
			at = next;
			Engine.Step ();
		}
		Report (mouse, at, at, TouchPhase.Ended);
		Engine.Step ();
		Input.SetTouches ();
		Engine.Step ();
	}

	static void Report (bool mouse, Vector2[] last, Vector2[] now, TouchPhase phase)
	{
		Touch[] touches = new Touch[now.Length];
		for (int f = 0; f < now.Length; f++)
			touches[f] = new Touch { fingerId = f, position = now[f], deltaPosition = now[f] - last[f], phase = phase };
		Input.SetTouches (touches);
		if (!mouse)
			return;
		Input.SetMousePosition (now[0]);
		Input.SetMouseButton (0, phase != TouchPhase.Ended);
	}

	// The renderer's and the speaker's stand-in: the active objects below PATH with their texts,
	// sprite names, cameras, sounds, tap points and bars; a line ending "#n" is the n-th active
	// sibling of its name (n from 2), "Name#n" in a PATH.
	public static string Show (string path)
	{
		StringBuilder sb = new StringBuilder ();
		if (string.IsNullOrEmpty (path))
			ShowAll (Roots (), 0, sb);
		else
		{
			GameObject go = Find (path);
			if (go)
				Show (go.transform, 0, sb);
			else
				sb.AppendLine ("nothing active at " + path);
		}
		return sb.ToString ();
	}

	static void ShowAll (Transform[] among, int depth, StringBuilder sb)
	{
		foreach (Transform t in among)
			if (t && t.gameObject.activeSelf)
				Show (t, depth, sb);
	}

	static void Show (Transform t, int depth, StringBuilder sb)
	{
		sb.Append (' ', depth * 2).Append (t.name);
		tk2dTextMesh text = t.GetComponent<tk2dTextMesh> ();
		if (text)
			sb.Append (" \"").Append (text.text).Append ('"');
		tk2dBaseSprite sprite = t.GetComponent<tk2dBaseSprite> ();
		if (sprite && sprite.CurrentSprite != null)
			sb.Append (" [").Append (sprite.CurrentSprite.name).Append (']');
		tk2dUIItem item = t.GetComponent<tk2dUIItem> ();
		if (item)
		{
			Collider hit = t.GetComponent<Collider> ();
			sb.Append (item.enabled && (hit == null || hit.enabled) ? " <click>" : " <click: off>");
		}
		Camera cam = t.GetComponent<Camera> ();
		if (cam)
			sb.Append (" @(").Append (N (t.position.x)).Append (", ").Append (N (t.position.y)).Append (") scale ").Append (N (t.localScale.x));
		AudioSource audio = t.GetComponent<AudioSource> ();
		if (audio)
			sb.Append (" {").Append (audio.clip != null ? audio.clip.name : "no clip").Append (audio.isPlaying ? " playing" : " stopped")
				.Append (" vol ").Append (N (audio.volume)).Append ('}');
		// Where a `touch` lands on it: the battle camera's screen point of its centre (OnClick's test).
		if (t.GetComponent<BoxCollider2D> () && Camera.main)
		{
			Camera main = Camera.main;
			Vector3 min = main.ScreenToWorldPoint (Vector3.zero), max = main.ScreenToWorldPoint (new Vector3 (Screen.width, Screen.height, 0f));
			sb.Append (" at (").Append (Mathf.RoundToInt ((t.position.x - min.x) / (max.x - min.x) * Screen.width)).Append (", ")
				.Append (Mathf.RoundToInt ((t.position.y - min.y) / (max.y - min.y) * Screen.height)).Append (')');
		}
		ValueBar bar = t.GetComponent<ValueBar> ();
		if (bar && bar.m_barValue)
			sb.Append (" fill ").Append (N (bar.m_barValue.localScale.x));
		int n = 0;
		foreach (Transform c in t.parent != null ? Children (t.parent) : Roots ())
		{
			if (c.name == t.name && c.gameObject.activeSelf)
				n++;
			if (c == t)
				break;
		}
		if (n > 1)
			sb.Append (" #").Append (n);
		sb.AppendLine ();
		ShowAll (Children (t), depth + 1, sb);
	}
}
