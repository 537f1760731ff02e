// Stand-in for the Facebook SDK for Unity: FB, the sign-in and sharing service.
// Never logged in; nothing is posted.
using System.Collections.Generic;
using UnityEngine;

public static class FB
{
	public static bool IsLoggedIn { get { return false; } }

	public static string UserId { get { return string.Empty; } }

	public static void Feed(string toId, string link, string linkName, string linkCaption, string linkDescription,
		string picture, string mediaSource, string actionName, string actionLink, string reference,
		Dictionary<string, string[]> properties, System.Action<string> callback)
	{
		Debug.Log("FB.Feed: not logged in, nothing posted (" + linkName + ")");
	}
}
