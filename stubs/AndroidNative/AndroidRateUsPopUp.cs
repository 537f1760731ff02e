// Stand-in for the Android native plug-in: AndroidRateUsPopUp, the native "rate this app" dialog.
// Prints the dialog and its buttons, and stays open until the host (the player's user, or a test)
// answers it with Answer.
using System;
using UnityEngine;

public class AndroidRateUsPopUp : MonoBehaviour
{
	[field: NonSerialized] public event Action<AndroidDialogResult> OnComplete;

	public static AndroidRateUsPopUp Create(string title, string message, string url)
	{
		Debug.Log("AndroidRateUsPopUp: " + title + ": " + message + " (" + url + ") buttons: RATED, REMIND, DECLINED");
		return new GameObject("AndroidRateUsPopUp").AddComponent<AndroidRateUsPopUp>();
	}

	// Host-facing: the button the user pressed; the dialog closes.
	public void Answer(AndroidDialogResult result)
	{
		Debug.Log("AndroidRateUsPopUp: answered " + result);
		if (OnComplete != null)
			OnComplete(result);
		Destroy(gameObject);
	}
}
