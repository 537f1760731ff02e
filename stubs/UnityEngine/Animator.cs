// Plain stand-in for Unity's engine: UnityEngine.Animator and its small types (AnimationClip, AnimationEvent,
// AnimatorStateInfo, AnimatorClipInfo). No controller asset here: the host gives an Animator its clips
// (AddClip) and, if it wants them, its transitions (AddTransition). The Animator keeps its parameters and
// plays the state that a trigger, a bool set true, or Play names; the first clip added is the entry state.
// Per frame (MediaStep) the clip time advances by deltaTime * speed, and each animation event whose time is
// passed is sent with SendMessage to the object's components. A non-looping clip that ends stays on its last
// frame unless the host gave an exit transition. A condition (AddCondition) holds back a request for its state
// until the bool has its value, as Unity keeps a trigger until a transition takes it. Disabling the Animator
// or its object resets its state and parameters, as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Animator : Behaviour
	{
		internal static readonly List<Animator> s_live = new List<Animator>();

		// What the host sets up (copied by Instantiate).
		List<AnimationClip> m_clips = new List<AnimationClip>();
		List<Transition> m_transitions = new List<Transition>();
		List<Transition> m_conditions = new List<Transition>();
		float m_speed = 1f;

		// Run-time state (not copied: a clone starts fresh, as a new Animator does).
		[NonSerialized] Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
		[NonSerialized] HashSet<string> m_triggers = new HashSet<string>();
		[NonSerialized] string m_state;
		[NonSerialized] AnimationClip m_clip;
		[NonSerialized] float m_time;
		[NonSerialized] bool m_fresh;          // events at the start time itself still fire
		[NonSerialized] string m_pending;      // state asked for this frame, entered at the next step
		[NonSerialized] string m_pendingBool;  // the bool that asked for m_pending (cleared if set false again)
		[NonSerialized] string m_pendingTrigger;
		[NonSerialized] float m_pendingTime;   // normalized start time, or NaN = keep playing if already there
		[NonSerialized] Action m_waiting;      // a request held back by a condition, made again once it holds
		[NonSerialized] string m_waitingState, m_waitingBool;

		class Transition
		{
			public string from;      // null = any state
			public string to;
			public string parameter; // null = when the from-state's clip has ended
			public bool value;
		}

		public Animator()
		{
			s_live.Add(this);
		}

		public float speed { get { return m_speed; } set { m_speed = value; } }

		// ---- host-facing set-up -------------------------------------------------------------------

		// Gives the Animator a state with this clip; the first clip added is the entry state.
		public AnimationClip AddClip(string name, float length, bool loop, params AnimationEvent[] events)
		{
			AnimationClip clip = new AnimationClip();
			clip.name = name;
			clip.length = length;
			clip.isLooping = loop;
			clip.events = events ?? new AnimationEvent[0];
			m_clips.Add(clip);
			return clip;
		}

		// A transition of the host's controller: from a state (null = any state) to another, when the bool
		// `parameter` has `value`, or (parameter null) when the from-state's clip has played to its end.
		public void AddTransition(string from, string to, string parameter = null, bool value = true)
		{
			m_transitions.Add(new Transition { from = from, to = to, parameter = parameter, value = value });
		}

		// A further condition on every transition into `to`: bool `parameter` must have `value`.
		public void AddCondition(string to, string parameter, bool value)
		{
			m_conditions.Add(new Transition { to = to, parameter = parameter, value = value });
		}

		bool Waits(string state)
		{
			foreach (Transition c in m_conditions)
				if (c.to == state && GetBool(c.parameter) != c.value) return true;
			return false;
		}

		// ---- parameters -----------------------------------------------------------------------

		public void SetTrigger(string name)
		{
			m_triggers.Add(name);
			Request(name, float.NaN, null, name);
		}

		public void SetBool(string name, bool value)
		{
			bool old;
			m_bools.TryGetValue(name, out old);
			m_bools[name] = value;
			if (value && !old) Request(name, float.NaN, name, null);
			else if (!value && m_pendingBool == name) ClearPending();
			if (!value && m_waitingBool == name) m_waiting = null;
		}

		public bool GetBool(string name)
		{
			bool v;
			m_bools.TryGetValue(name, out v);
			return v;
		}

		// ---- states -----------------------------------------------------------------------------

		public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			Request(stateName, float.IsNegativeInfinity(normalizedTime) ? float.NaN : normalizedTime, null, null);
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			EnsureState();
			float len = m_clip != null ? m_clip.length : 0f;
			return new AnimatorStateInfo(len);
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			EnsureState();
			if (m_clip == null) return new AnimatorClipInfo[0];
			return new[] { new AnimatorClipInfo(m_clip) };
		}

		void Request(string state, float normalizedTime, string byBool, string byTrigger)
		{
			// A trigger always (re)starts its state; a bool set true or Play without a time keeps a
			// state that is already playing.
			if (Waits(state))
			{
				m_waiting = () => Request(state, normalizedTime, byBool, byTrigger);
				m_waitingState = state;
				m_waitingBool = byBool;
				return;
			}
			m_pending = state;
			m_pendingTime = byTrigger != null ? 0f : normalizedTime;
			m_pendingBool = byBool;
			m_pendingTrigger = byTrigger;
		}

		void ClearPending()
		{
			m_pending = null;
			m_pendingBool = null;
			m_pendingTrigger = null;
		}

		void EnsureState()
		{
			if (m_state == null && m_clips.Count > 0) Enter(m_clips[0].name, 0f);
		}

		AnimationClip FindClip(string name)
		{
			foreach (AnimationClip c in m_clips)
				if (c.name == name) return c;
			return null;
		}

		void Enter(string state, float normalizedTime)
		{
			m_state = state;
			m_clip = FindClip(state);
			m_time = m_clip != null ? normalizedTime * m_clip.length : 0f;
			m_fresh = true;
		}

		// Unity resets a disabled Animator (state and parameters) unless told to keep them.
		internal override void OnEngineActive(bool active)
		{
			if (active) return;
			m_bools.Clear();
			m_triggers.Clear();
			ClearPending();
			m_waiting = null;
			m_state = null;
			m_clip = null;
			m_time = 0f;
		}

		// ---- per frame --------------------------------------------------------------------------

		internal static void StepAll(float dt)
		{
			s_live.RemoveAll(a => a.m_destroyed);
			foreach (Animator a in s_live.ToArray())
				if (!a.m_destroyed && a.isActiveAndEnabled) a.Step(dt);
		}

		void Step(float dt)
		{
			EnsureState();
			if (m_waiting != null && m_pending == null && !Waits(m_waitingState))
			{
				Action waiting = m_waiting;
				m_waiting = null;
				waiting();
			}
			if (m_pending != null)
			{
				string state = m_pending;
				float t = m_pendingTime;
				if (m_pendingTrigger != null) m_triggers.Remove(m_pendingTrigger);
				ClearPending();
				if (float.IsNaN(t))
				{
					if (state != m_state) Enter(state, 0f);
				}
				else Enter(state, t);
			}
			else
			{
				foreach (Transition tr in m_transitions)
				{
					if (tr.parameter == null || (tr.from != null && tr.from != m_state) || tr.to == m_state || Waits(tr.to)) continue;
					if (GetBool(tr.parameter) == tr.value)
					{
						Enter(tr.to, 0f);
						break;
					}
				}
			}
			if (m_state == null) return;
			Advance(dt * m_speed);
			if (m_clip != null && !m_clip.isLooping && m_time >= m_clip.length && m_pending == null && isActiveAndEnabled)
			{
				foreach (Transition tr in m_transitions)
				{
					if (tr.parameter == null && tr.from == m_state)
					{
						Enter(tr.to, 0f);
						break;
					}
				}
			}
		}

		void Advance(float d)
		{
			AnimationClip clip = m_clip;
			if (clip == null)
			{
				m_time += d;
				return;
			}
			float prev = m_time;
			bool fresh = m_fresh;
			m_fresh = false;
			float len = clip.length;
			List<AnimationEvent> events = new List<AnimationEvent>(clip.events);
			events.Sort((a, b) => a.time.CompareTo(b.time));
			if (!clip.isLooping || len <= 0f)
			{
				float next = Math.Min(prev + d, len);
				m_time = next;
				foreach (AnimationEvent e in events)
				{
					if ((e.time > prev || (fresh && e.time >= prev)) && e.time <= next)
						if (!Fire(e, clip)) return;
				}
				return;
			}
			float end = prev + d;
			m_time = end;
			for (int cycle = (int)Math.Floor(prev / len); cycle * len <= end; cycle++)
			{
				foreach (AnimationEvent e in events)
				{
					float t = cycle * len + e.time;
					if ((t > prev || (fresh && t >= prev)) && t <= end)
						if (!Fire(e, clip)) return;
				}
			}
		}

		// Sends the event as Unity does; a receiver that takes a parameter gets the event's float (the only
		// kind the game's receivers take).
		// False when the event left the Animator unable to go on (another clip, object off or destroyed).
		bool Fire(AnimationEvent e, AnimationClip clip)
		{
			gameObject.SendMessage(e.functionName, e.floatParameter, SendMessageOptions.RequireReceiver);
			return !m_destroyed && isActiveAndEnabled && m_clip == clip;
		}
	}

	public partial class AnimationClip : Object
	{
		public float length { get; set; }
		public bool isLooping { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public partial class AnimationEvent
	{
		public string functionName;
		public float time;
		public float floatParameter;
	}

	public partial struct AnimatorStateInfo
	{
		readonly float m_length;

		internal AnimatorStateInfo(float length)
		{
			m_length = length;
		}

		public float length { get { return m_length; } }
	}

	public partial struct AnimatorClipInfo
	{
		readonly AnimationClip m_clip;

		internal AnimatorClipInfo(AnimationClip clip)
		{
			m_clip = clip;
		}

		public AnimationClip clip { get { return m_clip; } }
	}
}
