// Stand-in for the Unity Ads helper: UnityAdsHelper, the rewarded-video ad service.
// Shows no ad: a request reports Failed, unless a test's own call set a result for the next one.
using System;
using UnityEngine;

public class UnityAdsHelper
{
	public enum AdResult
	{
		Finished,
		Skipped,
		Failed
	}

	static AdResult s_nextResult = AdResult.Failed;

	// Host-facing, for tests only: the result the next ShowAd reports (once).
	public static void SetNextResultForTest(AdResult result)
	{
		s_nextResult = result;
	}

	// No ad is shown; onFinish gets the result at once.
	public static void ShowAd(Action<AdResult> onFinish)
	{
		AdResult result = s_nextResult;
		s_nextResult = AdResult.Failed;
		Debug.Log("UnityAdsHelper: no ad shown, " + result);
		onFinish(result);
	}
}
