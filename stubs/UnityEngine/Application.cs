// A plain stand-in for Unity's engine (UnityEngine.Application): the level name, the log hook.
namespace UnityEngine
{
	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceivedThreaded;

		internal static LogCallback LogHandler { get { return logMessageReceivedThreaded; } }

		public static string loadedLevelName { get; private set; } = "";

		// There are no scenes to load here: the level's name is recorded and the objects not kept by
		// DontDestroyOnLoad are destroyed, as a level change does; the host makes the new level's objects.
		public static void LoadLevel(string name)
		{
			Debug.Log("LoadLevel " + name);
			loadedLevelName = name;
			foreach (GameObject root in Engine.RootObjects)
				if (!root.m_dontDestroyOnLoad) Object.Destroy(root);
		}
	}
}
