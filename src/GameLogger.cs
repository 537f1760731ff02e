/*
 * Turns analytics calls into log lines through TDebug.Log, each prefixed with "[GameLogger]" and,
 * where given, followed by " = value". The two battle setters only log a fixed event name with
 * their argument, so nothing is stored and every call just writes one line.
 */
using UnityEngine;

/// <summary>
/// The game's analytics log. Here the events go to the game's own log.
/// </summary>
public static class GameLogger
{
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
		// The receipt goes in parentheses unless it equals the empty string; a null receipt does
		// not equal it, so it prints as empty parentheses.
		TDebug.Log("[GameLogger] Purchase: " + item + ", " + amount + " " + currency + (receipt != string.Empty ? " (" + receipt + ")" : string.Empty));
	}

	public static void SetGemboardTime(float seconds)
	{
		LogEvent("Battle:GemboardTime", seconds);
	}

	public static void SetVictorsArmySize(int size)
	{
		LogEvent("Battle:VictorsArmySize", size);
	}
}
