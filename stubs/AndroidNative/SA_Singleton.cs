// Stand-in for the Android native plug-in: SA_Singleton<T>, its lazily made scene singleton.
using UnityEngine;

public abstract class SA_Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T s_instance;

	// The one T in the scene, made on first use.
	public static T instance
	{
		get
		{
			if (s_instance == null)
				s_instance = new GameObject(typeof(T).Name).AddComponent<T>();
			return s_instance;
		}
	}
}
