using UnityEngine;

/// <summary>
/// Level thresholds of the units' weapon sprites: row = UnitClass (hero classes), column = tier.
/// A unit shows weapon tier n from level WEAPON1LEVELS[class, n] on; a thrower at the last tier
/// throws explosives.
/// </summary>
public static class SpriteManager
{
	public static int[,] WEAPON1LEVELS =
	{
		{ 1, 10, 20 },	// Swordman
		{ 1, 10, 20 },	// Archer
		{ 1, 10, 20 },	// Infantry
		{ 1, 10, 20 },	// Lancer
		{ 1, 10, 20 },	// Thrower
		{ 1, 10, 20 },	// Heavy
	};
}
