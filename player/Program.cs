using System;
using System.IO;
using System.Text;
using UnityEngine;

// The start: plays the part of the host engine's scene and of the device. It sets the engine
// stand-in going, makes the first scene's objects, runs frames and turns typed commands into input.
public static class Program
{
	public static int Main (string[] args)
	{
		string server = null;
		string prefs = Path.Combine (Directory.GetCurrentDirectory (), "player.prefs.json");
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--server")
				server = args[++i];
			else if (args[i] == "--prefs")
				prefs = args[++i];
			else if (args[i] == "--seed")
				UnityEngine.Random.InitState (int.Parse (args[++i]));
		}
		Engine.ResourcesPath = Path.Combine (AppContext.BaseDirectory, "Resources");
		PlayerPrefs.FilePath = prefs;
		Scene.Build (server);
		Engine.RunFrames (2);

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
		return float.Parse (s, System.Globalization.CultureInfo.InvariantCulture);
	}

	// The tk2dUIItem on the object at PATH is clicked, as 2D Toolkit's UI manager delivers it.
	public static void Click (string path)
	{
		GameObject go = GameObject.Find (path);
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

	// Mouse down at the first point, moved to the second over frames, then up.
	public static void Drag (float x1, float y1, float x2, float y2)
	{
		const int steps = 6;
		Input.SetMousePosition (new Vector3 (x1, y1, 0f));
		Input.SetMouseButton (0, true);
		Engine.Step ();
		for (int i = 1; i <= steps; i++)
		{
			Input.SetMousePosition (new Vector3 (x1 + (x2 - x1) * i / steps, y1 + (y2 - y1) * i / steps, 0f));
			Engine.Step ();
		}
		Input.SetMouseButton (0, false);
		Engine.RunFrames (2);
	}

	// The renderer's stand-in: the active objects below PATH with their texts and sprite names.
	public static string Show (string path)
	{
		StringBuilder sb = new StringBuilder ();
		if (string.IsNullOrEmpty (path))
		{
			foreach (GameObject root in Engine.RootObjects)
				if (root && root.activeSelf)
					Show (root.transform, 0, sb);
		}
		else
		{
			GameObject go = GameObject.Find (path);
			if (go)
				Show (go.transform, 0, sb);
			else
				sb.AppendLine ("nothing active at " + path);
		}
		return sb.ToString ();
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
		sb.AppendLine ();
		for (int i = 0; i < t.childCount; i++)
			if (t.GetChild (i).gameObject.activeSelf)
				Show (t.GetChild (i), depth + 1, sb);
	}
}
