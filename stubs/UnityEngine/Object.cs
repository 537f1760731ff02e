// A plain stand-in for Unity's engine (UnityEngine.Object): names, instance ids, the null test of a
// destroyed object, Instantiate as a clone of the GameObject tree, Destroy at the end of the frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class Object
	{
		static int s_nextId;
		readonly int m_instanceId = --s_nextId;
		string m_name = "";
		internal bool m_destroyed;

		public virtual string name { get { return m_name; } set { m_name = value; } }

		public int GetInstanceID() { return m_instanceId; }

		/// <summary>
		/// The type appears by its short name, as "Cube (GameObject)", where Unity prints the full
		/// name with its namespace, as "Cube (UnityEngine.GameObject)".
		/// </summary>
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (ReferenceEquals(o, null) && other != null) return false;
			return this == o;
		}

		public override int GetHashCode() { return m_instanceId; }

		// ---- Instantiate -------------------------------------------------------------------------

		public static Object Instantiate(Object original)
		{
			return Clone(original, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Clone(original, true, position, rotation);
		}

		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			// Only a GameObject can be cloned here: passing a component throws an
			// InvalidCastException at the cast below, while Unity clones that component's whole
			// GameObject and returns the copied component.
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			// The game only clones GameObjects (its prefabs).
			GameObject srcGo = (GameObject)original;
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(srcGo, map);
			clone.name = srcGo.name + "(Clone)";
			foreach (var pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			}
			Transform t = clone.transform;
			t.SetParentInternal(null);
			if (placed)
			{
				t.position = position;
				t.rotation = rotation;
			}
			// Messages only after the whole tree is built, as in Unity.
			if (clone.activeInHierarchy)
				GameObject.Activate(clone);
			return clone;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name, false);
			go.m_activeSelf = src.m_activeSelf;
			go.tag = src.tag;
			map[src] = go;
			Transform st = src.transform, dt = go.transform;
			map[st] = dt;
			dt.m_localPosition = st.m_localPosition;
			dt.m_localRotation = st.m_localRotation;
			dt.m_localScale = st.m_localScale;
			foreach (Component c in src.m_components)
			{
				if (c is Transform) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_gameObject = go;
				Behaviour sb = c as Behaviour;
				if (sb != null) ((Behaviour)nc).m_enabled = sb.m_enabled;
				go.m_components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in st.m_children)
			{
				GameObject cgo = CloneTree(child.gameObject, map);
				cgo.transform.m_parent = dt;
				dt.m_children.Add(cgo.transform);
			}
			return go;
		}

		static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

		// The fields Unity would serialize: public or [SerializeField], not static, not [NonSerialized]
		// (the stand-ins' own component types keep all their fields); the engine's bookkeeping in
		// Object/Component/Behaviour/MonoBehaviour is not copied.
		static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (s_fields.TryGetValue(type, out list)) return list;
			list = new List<FieldInfo>();
			bool standIn = type.Assembly == typeof(Object).Assembly;
			for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
				&& t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsNotSerialized) continue;
					if (!standIn && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
					list.Add(f);
				}
			}
			s_fields[type] = list;
			return list;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in SerializedFields(src.GetType()))
				f.SetValue(dst, CloneValue(f.GetValue(src), map, 0));
		}

		// Object references into the cloned tree point at the clone; lists, arrays and [Serializable]
		// plain classes are copied (Unity serializes them by value).
		static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			Object o = v as Object;
			if (o != null)
			{
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || depth > 8) return v;
			if (t.IsArray)
			{
				Array a = (Array)v;
				if (a.Rank != 1) return a.Clone();
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)v;
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in l) nl.Add(CloneValue(e, map, depth + 1));
				return nl;
			}
			// Unity does not serialize dictionaries, so its clone keeps whatever its own field
			// initializer made; this stub instead copies every entry, cloning keys and values.
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary d = (IDictionary)v;
				IDictionary nd = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in d) nd[CloneValue(e.Key, map, depth + 1)] = CloneValue(e.Value, map, depth + 1);
				return nd;
			}
			if (t.IsDefined(typeof(SerializableAttribute), false) && !t.Assembly.FullName.StartsWith("System"))
			{
				object copy = t.IsValueType ? v : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				foreach (FieldInfo f in SerializedFields(t))
					f.SetValue(copy, CloneValue(f.GetValue(v), map, depth + 1));
				return copy;
			}
			return v;
		}

		// ---- Destroy -----------------------------------------------------------------------------

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			Engine.QueueDestroy(obj, Time.time + t);
		}

		public static void DestroyObject(Object obj)
		{
			Destroy(obj, 0f);
		}

		internal static void DestroyNow(Object obj)
		{
			if (IsNull(obj)) return;
			GameObject go = obj as GameObject;
			if (go != null)
			{
				GameObject.DestroyTree(go);
				return;
			}
			Component c = obj as Component;
			if (c != null)
			{
				if (c is Transform)
				{
					Debug.LogError("Destroying the transform component is not allowed.");
					return;
				}
				GameObject.DestroyComponent(c);
				return;
			}
			obj.m_destroyed = true;
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
		}

		// ---- Find --------------------------------------------------------------------------------

		// The game looks up components only.
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in Engine.AllGameObjects())
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_components)
					if (c is T) found.Add((T)(Object)c);
			}
			return found.ToArray();
		}
	}
}
