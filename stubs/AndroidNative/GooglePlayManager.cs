// Stand-in for the Android native plug-in: GooglePlayManager, the Google Play Games service.
// Prints and keeps what the game asked to record; nothing is sent anywhere.
using System.Collections.Generic;
using UnityEngine;

public class GooglePlayManager : SA_Singleton<GooglePlayManager>
{
	// Host-facing: achievement id -> steps recorded (unlocked ones read 1 if never incremented).
	public Dictionary<string, int> Achievements = new Dictionary<string, int>();

	public void IncrementAchievementById(string achievementId, int numsteps)
	{
		int steps;
		Achievements.TryGetValue(achievementId, out steps);
		Achievements[achievementId] = steps + numsteps;
		Debug.Log("GooglePlayManager: achievement " + achievementId + " +" + numsteps + " = " + Achievements[achievementId]);
	}

	public void UnlockAchievementById(string achievementId)
	{
		if (!Achievements.ContainsKey(achievementId))
			Achievements[achievementId] = 1;
		Debug.Log("GooglePlayManager: achievement " + achievementId + " unlocked");
	}
}
