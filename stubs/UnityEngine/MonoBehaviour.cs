// A plain stand-in for Unity's engine (UnityEngine.MonoBehaviour): Unity's messages found by
// reflection (public or private, inherited), coroutines and Invoke, all run by Engine.Step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;
		internal bool m_enableCalled;

		internal void AwakeIfNeeded()
		{
			if (m_awoken) return;
			m_awoken = true;
			Engine.Register(this);
			SendMessageToSelf("Awake");
		}

		internal void EnableIfNeeded()
		{
			if (m_enableCalled || m_destroyed) return;
			m_enableCalled = true;
			SendMessageToSelf("OnEnable");
		}

		internal void DisableIfNeeded()
		{
			if (!m_enableCalled) return;
			m_enableCalled = false;
			SendMessageToSelf("OnDisable");
		}

		// ---- Messages by reflection ----------------------------------------------------------

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> byName;
			if (!s_methods.TryGetValue(type, out byName))
				s_methods[type] = byName = new Dictionary<string, MethodInfo>();
			MethodInfo found;
			if (byName.TryGetValue(name, out found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						found = m;
						if (m.GetParameters().Length == 0) break;
					}
				}
			}
			byName[name] = found;
			return found;
		}

		internal void SendMessageToSelf(string name)
		{
			Message(name, null);
		}

		// Calls the named method if this behaviour has one; an exception in it is logged, as in Unity.
		internal bool Message(string name, object value)
		{
			MethodInfo m = FindMethod(GetType(), name);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = null;
			if (ps.Length == 1)
			{
				object arg = value;
				if (arg == null && ps[0].ParameterType.IsValueType) arg = Activator.CreateInstance(ps[0].ParameterType);
				args = new[] { arg };
			}
			object result;
			try
			{
				result = m.Invoke(this, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return true;
			}
			IEnumerator routine = result as IEnumerator;
			if (routine != null && gameObject.activeInHierarchy) Engine.StartCoroutine(this, routine);
			return true;
		}

		// ---- Coroutines ----------------------------------------------------------------------

		// As in Unity, the routine runs at once up to its first yield; an inactive object starts none.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			return Engine.StartCoroutine(this, routine);
		}

		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

		// ---- Invoke --------------------------------------------------------------------------

		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1f); }
		/// <summary>
		/// A repeat rate of zero or less gives a single call in this stub, unlike Unity, which
		/// throws when the repeat rate is not above 0.00001.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke(string methodName) { Engine.CancelInvokes(this, methodName); }
		public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
	}

	public partial class YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal object m_wait;
		internal int m_waitFrame;
		internal float m_waitUntil;
		internal bool m_yieldedAtEnd;
		internal bool m_done;
	}

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed partial class WaitForEndOfFrame : YieldInstruction { }

	public sealed partial class WaitForFixedUpdate : YieldInstruction { }
}
