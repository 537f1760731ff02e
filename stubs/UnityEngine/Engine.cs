// A plain stand-in for Unity's engine: the frame loop the host (player, tests) drives in place of
// Unity's player loop. One Step is one frame with a fixed time step.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Engine
	{
		static readonly List<GameObject> s_roots = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();

		sealed class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float repeat;
		}

		public static float FrameTime { get; set; } = 1f / 30f;

		// A due time within this of now counts as reached (float sums of the step drift a little).
		const float k_epsilon = 1e-4f;

		public static string ResourcesPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

		// Scene roots, active or not, in creation order.
		public static IEnumerable<GameObject> RootObjects { get { return s_roots.ToArray(); } }

		internal static void AddRoot(GameObject go) { if (!s_roots.Contains(go)) s_roots.Add(go); }
		internal static void RemoveRoot(GameObject go) { s_roots.Remove(go); }

		// Every live GameObject of the scene, parents before children.
		internal static List<GameObject> AllGameObjects()
		{
			var list = new List<GameObject>();
			foreach (GameObject root in s_roots) AddTree(root, list);
			return list;
		}

		static void AddTree(GameObject go, List<GameObject> list)
		{
			list.Add(go);
			foreach (Transform child in go.transform.m_children) AddTree(child.gameObject, list);
		}

		internal static void Register(MonoBehaviour mb)
		{
			s_behaviours.Add(mb);
			s_pendingStart.Add(mb);
		}

		// ---- The frame -----------------------------------------------------------------------

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++) Step();
		}

		public static void RunSeconds(float s)
		{
			int n = Mathf.CeilToInt(s / FrameTime - 1e-4f);
			RunFrames(Math.Max(n, 1));
		}

		public static void Step()
		{
			// As on a device, a frame takes real time while a request is out (until it is answered),
			// so a reply is timed by the game's own timeouts as it would be there.
			System.Threading.SpinWait.SpinUntil(() => WWW.s_pending == 0, (int)(FrameTime * 1000f));
			Time.Advance(FrameTime);
			s_behaviours.RemoveAll(b => b.m_destroyed);

			RunStarts();
			Resume(Phase.Fixed); // no script has FixedUpdate; WaitForFixedUpdate coroutines go on here

			RunStarts();
			Call("Update");
			RunInvokes();
			Resume(Phase.Update);
			MediaStep.Update();

			RunStarts();
			Call("LateUpdate");
			Resume(Phase.EndOfFrame);

			s_phase = Phase.None;
			RunDestroys();
			Input.EndFrame();
		}

		static void RunStarts()
		{
			while (s_pendingStart.Count > 0)
			{
				bool any = false;
				foreach (MonoBehaviour mb in s_pendingStart.ToArray())
				{
					if (mb.m_destroyed) { s_pendingStart.Remove(mb); continue; }
					if (!mb.isActiveAndEnabled) continue;
					s_pendingStart.Remove(mb);
					mb.m_started = true;
					mb.SendMessageToSelf("Start");
					any = true;
				}
				if (!any) break;
			}
		}

		static void Call(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (!mb.m_started || !mb.isActiveAndEnabled) continue;
				if (MonoBehaviour.FindMethod(mb.GetType(), message) == null) continue;
				mb.SendMessageToSelf(message);
			}
		}

		static void RunDestroys()
		{
			float now = Time.time;
			foreach (var pair in s_destroyQueue.ToArray())
			{
				if (pair.Value > now + k_epsilon) continue;
				s_destroyQueue.Remove(pair);
				Object.DestroyNow(pair.Key);
			}
		}

		internal static void QueueDestroy(Object obj, float when)
		{
			s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
		}

		// Destroys every object and clears coroutines, invokes, input and time.
		public static void Reset()
		{
			foreach (GameObject root in s_roots.ToArray()) Object.DestroyNow(root);
			s_roots.Clear();
			s_behaviours.Clear();
			s_pendingStart.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_destroyQueue.Clear();
			Input.Clear();
			MediaStep.Reset();
			Time.Reset();
		}

		// ---- Coroutines ----------------------------------------------------------------------

		enum Phase { None, Fixed, Update, EndOfFrame }

		static Phase s_phase;

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { m_owner = owner, m_routine = routine };
			s_coroutines.Add(co);
			Advance(co);
			return co;
		}

		// Runs the coroutine up to its next yield and notes what it waits for.
		static void Advance(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (co.m_done) return;
			if (!more)
			{
				Finish(co);
				return;
			}
			object y = co.m_routine.Current;
			co.m_wait = y;
			co.m_waitFrame = Time.frameCount;
			co.m_yieldedAtEnd = s_phase == Phase.EndOfFrame;
			WaitForSeconds wfs = y as WaitForSeconds;
			if (wfs != null) co.m_waitUntil = Time.time + wfs.m_Seconds;
			IEnumerator nested = y as IEnumerator;
			if (nested != null) co.m_wait = StartCoroutine(co.m_owner, nested);
		}

		static void Finish(Coroutine co)
		{
			co.m_done = true;
			s_coroutines.Remove(co);
			// The outer coroutine goes on as soon as the one it waits for ends.
			foreach (Coroutine outer in s_coroutines.ToArray())
				if (outer.m_wait == co && !outer.m_done) Advance(outer);
		}

		static bool Ready(Coroutine co, Phase phase)
		{
			object w = co.m_wait;
			bool laterFrame = Time.frameCount > co.m_waitFrame;
			if (w is WaitForEndOfFrame) return phase == Phase.EndOfFrame && (laterFrame || !co.m_yieldedAtEnd);
			if (w is WaitForFixedUpdate) return phase == Phase.Fixed && laterFrame;
			if (phase != Phase.Update || !laterFrame) return false;
			if (w is WaitForSeconds) return Time.time + k_epsilon >= co.m_waitUntil;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is Coroutine) return ((Coroutine)w).m_done;
			return true;
		}

		static void Resume(Phase phase)
		{
			s_phase = phase;
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (co.m_done) continue;
				if (co.m_owner.m_destroyed) { co.m_done = true; s_coroutines.Remove(co); continue; }
				if (Ready(co, phase)) Advance(co);
			}
		}

		// Stops owner's coroutines that match (all of them when match is null).
		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> match)
		{
			if (owner == null) return;
			foreach (Coroutine co in s_coroutines.ToArray())
			{
				if (!ReferenceEquals(co.m_owner, owner) || (match != null && !match(co))) continue;
				co.m_done = true;
				s_coroutines.Remove(co);
			}
		}

		// ---- Invoke --------------------------------------------------------------------------

		internal static void AddInvoke(MonoBehaviour owner, string method, float delay, float repeat)
		{
			s_invokes.Add(new Invocation { owner = owner, method = method, time = Time.time + delay, repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour owner, string method)
		{
			if (owner == null) return;
			s_invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return s_invokes.Exists(i => ReferenceEquals(i.owner, owner) && i.method == method);
		}

		static void RunInvokes()
		{
			float now = Time.time;
			foreach (Invocation inv in s_invokes.ToArray())
			{
				if (!s_invokes.Contains(inv) || inv.time > now + k_epsilon) continue;
				if (inv.owner.m_destroyed) { s_invokes.Remove(inv); continue; }
				if (inv.repeat > 0f) inv.time += inv.repeat;
				else s_invokes.Remove(inv);
				if (MonoBehaviour.FindMethod(inv.owner.GetType(), inv.method) == null)
					Debug.LogError("Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
				else
					inv.owner.SendMessageToSelf(inv.method);
			}
		}
	}
}
