// Stand-in for the Android native plug-in: AndroidDialogResult, the button a native dialog was closed with.
public enum AndroidDialogResult
{
	RATED,
	REMIND,
	DECLINED
}
