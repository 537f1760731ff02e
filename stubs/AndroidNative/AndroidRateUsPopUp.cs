// Stand-in for the Android native plug-in: AndroidRateUsPopUp, the native "rate this app" dialog.
// Prints the dialog, then on its first frame answers it with NextResult, which the host (a test or
// the player) chooses; by default the player asks to be reminded later.
using System;
using UnityEngine;

public class AndroidRateUsPopUp : MonoBehaviour
{
	// Host-facing: the answer the next dialogs get.
	public static AndroidDialogResult NextResult = AndroidDialogResult.REMIND;

	[field: NonSerialized] public event Action<AndroidDialogResult> OnComplete;

	public static AndroidRateUsPopUp Create(string title, string message, string url)
	{
		Debug.Log("AndroidRateUsPopUp: " + title + ": " + message + " (" + url + ")");
		return new GameObject("AndroidRateUsPopUp").AddComponent<AndroidRateUsPopUp>();
	}

	void Update()
	{
		AndroidDialogResult result = NextResult;
		Debug.Log("AndroidRateUsPopUp: answered " + result);
		if (OnComplete != null)
			OnComplete(result);
		Destroy(gameObject);
	}
}
