using UnityEngine;

// The game's own log: hands on to Unity's Debug log.
public static class TDebug
{
	public static void Log (string message)
	{
		Debug.Log (message);
	}

	public static void LogWarning (string message)
	{
		Debug.LogWarning (message);
	}

	public static void LogError (string message)
	{
		Debug.LogError (message);
	}
}
