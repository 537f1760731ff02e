using UnityEngine;

/// <summary>
/// The game's tuning values, set in the inspector on one object in the scene. The defaults below
/// fit the battle scene's camera (orthographic size 5, so the screen spans y -5..5) and a board of
/// 1-unit gems.
/// </summary>
public class Settings : MonoBehaviour
{
	public static Settings Instance { get; private set; }

	// Logging
	public bool m_logMessages = false;
	public bool m_logAudioMessages = false;
	public bool m_logNetworkMessages = false;
	public bool m_logNodeMessages = false;
	public bool m_logFragmentMessages = false;
	public bool m_debugDraw = false;
	public bool m_screenshotMode = false;

	// User
	public int m_maxUserGold = 999999;
	public int m_maxUserMedallions = 99999;
	// Three slots: the save keeps three spells per hero and only slots 2 and 3 have a price.
	public int m_maxSpellSlots = 3;

	// Battle field
	// The band units walk in; the top line is also the depth reference of the unit sorting.
	public float m_yClampTop = 3.5f;
	public float m_yClampBot = -4.5f;
	// Units spawn this far outside the army holders (at the lower screen corners) and the
	// walkable x range is inset by it from the screen edges.
	public float m_xSpawn = 1f;
	// Height above the army holders at which units spawn (plus -5..4).
	public float m_ySpawn = 5f;
	// Spell areas keep their top below this line.
	public float m_ySkill = 4f;
	// Depth per world unit of height: a unit lower on the field is drawn in front.
	public float m_sortLayerDepth = 0.01f;
	public bool m_unitSorting = true;
	public bool m_forceSort = false;

	// Armies
	public bool m_capArmySize = true;
	public int m_playerCap = 60;
	public int m_enemyCap = 60;
	public float m_unitWaitTime = 0.5f;
	// Time the winners cheer before the round ends.
	public float m_unitCheerTime = 3f;
	public float m_collisionDistance = 0.4f;
	public float m_xMove = 0.3f;
	public float m_yMove = 0.2f;
	public bool m_friendlyFire = false;
	public bool m_heroPickup = false;
	// Percent chances (0..100).
	public int m_chanceToTalkOnKill = 10;
	public int m_gravityBlastOffChance = 10;

	// Effects
	public bool m_useGore = true;
	public float m_goreTimer = 0.5f;
	public float m_defaultDeathKnockbackForce = 2f;
	public float m_explodePeak = 0.5f;
	public float m_maxShadowScaleHeight = 5f;

	// Gem board
	public bool m_strictMoves = true;
	public bool m_slowTimeOnMatch = false;
	public float m_slowTime = 0.5f;
	public float m_gemSwapSpeed = 8f;
	public float m_gemFallSpeed = 12f;
	public float m_gemAccelerate = 40f;
	public float m_gemFallSpeedLimit = 30f;
	public float m_gemOffsetTimed = 0.02f;
	public float m_gemHangTime = 0.1f;
	public bool m_gemSquish = true;
	public float m_gemSquishMin = 0.1f;
	public float m_gemSquishMax = 0.2f;
	public float m_gemSquishSpeed = 3f;
	public bool m_gemBounce = true;
	public float m_gemBounceDistance = 0.1f;
	public float m_gemBounceBackSpeed = 2f;
	// Rainbow gems: spawn weight, most on the board at once, most per round.
	public int m_pRainbow = 1;
	public int m_mRainbow = 1;
	public int m_lRainbow = 1;
	// Most medallion gems on the board at once.
	public int m_mMedallion = 1;

	private void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// The z that draws something standing at height y in its place among the units: lower on the
	/// field is nearer the camera.
	/// </summary>
	public float SortLayer(float in_y)
	{
		return (in_y - m_yClampTop) * m_sortLayerDepth;
	}

	public float SortLayer(Vector3 in_position)
	{
		return SortLayer(in_position.y);
	}

	/// <summary>
	/// The same depth from a distance already measured down from the top line.
	/// </summary>
	public float SortLayer(Vector3 in_position, float in_distanceFromTop)
	{
		return -in_distanceFromTop * m_sortLayerDepth;
	}
}
