// A plain stand-in for Unity's engine (UnityEngine.Debug): the log writes to standard output and
// is handed to Application.logMessageReceivedThreaded, as in Unity.
using System;

namespace UnityEngine
{
	public static partial class Debug
	{
		/// <summary>
		/// Always false in this stub; in Unity it is true in the editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }

		public static void LogException(Exception exception)
		{
			Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace);
		}

		static void Write(LogType type, object message, string stackTrace = "")
		{
			string text = message == null ? "Null" : message.ToString();
			string prefix = type == LogType.Log ? "" : type + ": ";
			Console.WriteLine(prefix + text);
			if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace)) Console.WriteLine(stackTrace);
			Application.LogCallback handler = Application.LogHandler;
			if (handler != null) handler(text, stackTrace ?? "", type);
		}
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}
}
