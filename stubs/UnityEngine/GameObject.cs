// A plain stand-in for Unity's engine (UnityEngine.GameObject): a named holder of components with a
// Transform, active state, tag and layer; activation sends Awake/OnEnable/OnDisable as Unity does.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_dontDestroyOnLoad;
		readonly Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool register)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (register) Engine.AddRoot(this);
		}

		/// <summary>
		/// This stub accepts and keeps any tag string and any layer number; Unity throws for a tag
		/// not defined in the project and rejects layers outside 0 to 31.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return m_activeSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!m_activeSelf || m_destroyed) return false;
				Transform p = m_transform.m_parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value || m_destroyed) return;
			bool parentActive = m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy;
			m_activeSelf = value;
			if (!parentActive) return;
			if (value) Activate(this);
			else Deactivate(this);
		}

		// Awake (once) and OnEnable for every component below go that is now active in the hierarchy.
		internal static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null)
				{
					c.OnEngineActive(true);
					continue;
				}
				if (mb.m_destroyed || !ReferenceEquals(mb.m_gameObject, go)) continue;
				mb.AwakeIfNeeded();
				if (mb.m_enabled && go.activeInHierarchy) mb.EnableIfNeeded();
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
				if (child.gameObject.m_activeSelf) Activate(child.gameObject);
		}

		internal static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null)
				{
					c.OnEngineActive(false);
					continue;
				}
				mb.DisableIfNeeded();
				Engine.StopCoroutines(mb, null);
			}
			foreach (Transform child in go.m_transform.m_children.ToArray())
				if (child.gameObject.m_activeSelf) Deactivate(child.gameObject);
		}

		internal static void DestroyTree(GameObject go)
		{
			if (go.m_destroyed) return;
			if (go.activeInHierarchy) Deactivate(go);
			DestroyDown(go);
			go.m_transform.SetParentInternal(null);
			Engine.RemoveRoot(go);
		}

		static void DestroyDown(GameObject go)
		{
			foreach (Transform child in go.m_transform.m_children.ToArray())
				DestroyDown(child.gameObject);
			foreach (Component c in go.m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && mb.m_awoken) mb.SendMessageToSelf("OnDestroy");
				Engine.StopCoroutines(mb, null);
				Engine.CancelInvokes(mb, null);
				c.m_destroyed = true;
			}
			go.m_destroyed = true;
		}

		internal static void DestroyComponent(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				mb.DisableIfNeeded();
				if (mb.m_awoken) mb.SendMessageToSelf("OnDestroy");
				Engine.StopCoroutines(mb, null);
				Engine.CancelInvokes(mb, null);
			}
			c.m_destroyed = true;
			c.m_gameObject.m_components.Remove(c);
		}

		// ---- Components ------------------------------------------------------------------------

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_gameObject = this;
			m_components.Add(c);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && activeInHierarchy)
			{
				mb.AwakeIfNeeded();
				if (mb.m_enabled && activeInHierarchy && !mb.m_destroyed) mb.EnableIfNeeded();
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in m_components)
				if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<Component>();
			Collect(this, typeof(T), includeInactive, list);
			T[] typed = new T[list.Count];
			for (int i = 0; i < typed.Length; i++) typed[i] = (T)(object)list[i];
			return typed;
		}

		static void Collect(GameObject go, Type type, bool includeInactive, List<Component> list)
		{
			if (!includeInactive && !go.activeInHierarchy) return;
			foreach (Component c in go.m_components)
				if (type.IsInstanceOfType(c)) list.Add(c);
			foreach (Transform child in go.m_transform.m_children)
				Collect(child.gameObject, type, includeInactive, list);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = m_transform; t != null; t = t.m_parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(typeof(T));
				if (c != null) return (T)(object)c;
			}
			return default(T);
		}

		// ---- Messages --------------------------------------------------------------------------

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in m_components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.m_destroyed && mb.Message(methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- Find ------------------------------------------------------------------------------

		// Finds an active object by name, or by a path of names ("A/B/C"); a leading '/' ties the path
		// to a scene root.
		public static GameObject Find(string name)
		{
			bool fromRoot = name.StartsWith("/");
			string[] parts = (fromRoot ? name.Substring(1) : name).Split(new[] { '/' }, 2);
			foreach (GameObject go in Engine.AllGameObjects())
			{
				if (go.name != parts[0] || !go.activeInHierarchy) continue;
				if (fromRoot && go.m_transform.m_parent != null) continue;
				if (parts.Length == 1) return go;
				Transform t = go.m_transform.Find(parts[1]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}
}
