using UnityEngine;

/// <summary>
/// The boss's health bar: a ValueBar that Boss hangs at the bottom of the screen.
/// </summary>
public class BossHealthBar : ValueBar
{
}
