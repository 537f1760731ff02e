// A plain stand-in for Unity's engine (UnityEngine.Component and Behaviour): a part of a GameObject,
// handing the usual look-ups on to it.
namespace UnityEngine
{
	public partial class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }

		public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

		public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }

		// How the engine's activation tells the non-script components (Animator, AudioSource ...) that their
		// object or they themselves were switched on or off.
		internal virtual void OnEngineActive(bool active) { }
	}

	public partial class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_destroyed || !m_gameObject.activeInHierarchy) return;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb == null)
				{
					OnEngineActive(value);
					return;
				}
				if (value)
				{
					mb.AwakeIfNeeded();
					mb.EnableIfNeeded();
				}
				else mb.DisableIfNeeded();
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && !m_destroyed && m_gameObject.activeInHierarchy; } }
	}
}
