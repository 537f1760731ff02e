// Stand-in for the Android native plug-in: AndroidMessage, a native message box with one OK button.
// Prints the message instead of showing it.
using UnityEngine;

public class AndroidMessage
{
	public static void Create(string title, string message)
	{
		Debug.Log("AndroidMessage: " + title + ": " + message);
	}
}
