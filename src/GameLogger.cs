using UnityEngine;

/// <summary>
/// The game's analytics log. Here the events go to the game's own log; the figures of the round
/// in play (time on the gem board, the victors' army size) are kept for the events that follow.
/// </summary>
public static class GameLogger
{
	public static float GemboardTime { get; private set; }
	public static int VictorsArmySize { get; private set; }

	public static void LogEvent(string eventName)
	{
		TDebug.Log("[GameLogger] " + eventName);
	}

	public static void LogEvent(string eventName, int value)
	{
		TDebug.Log("[GameLogger] " + eventName + " = " + value);
	}

	public static void LogEvent(string eventName, float value)
	{
		TDebug.Log("[GameLogger] " + eventName + " = " + value);
	}

	public static void LogPurchaseEvent(string item, string currency, int amount, string receipt)
	{
		TDebug.Log("[GameLogger] Purchase: " + item + ", " + amount + " " + currency + (receipt != string.Empty ? " (" + receipt + ")" : string.Empty));
	}

	public static void SetGemboardTime(float seconds)
	{
		GemboardTime = seconds;
		LogEvent("Battle:GemboardTime", seconds);
	}

	public static void SetVictorsArmySize(int size)
	{
		VictorsArmySize = size;
		LogEvent("Battle:VictorsArmySize", size);
	}
}
