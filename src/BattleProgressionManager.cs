using UnityEngine;

/// <summary>
/// The tug-of-war bar shown between rounds: its base is the round the battle stands at. When
/// shown, the marker moves from where it was to the current base; Next skips that move first.
/// </summary>
public class BattleProgressionManager : MonoBehaviour
{
	/// <summary>
	/// The round the battle's progression stands at; each round's result is posted with it.
	/// </summary>
	public static int CurrentBase { get; private set; }

	// The bar: its value is the base, out of m_rounds.
	public ValueBar m_bar;
	public int m_rounds = 5;

	private bool m_barInitialised = false;

	void OnEnable()
	{
		if (m_bar == null)
			return;

		if (!m_barInitialised)
		{
			m_bar.Initialise(m_rounds);
			m_barInitialised = true;
		}

		m_bar.SetNewValue(CurrentBase);
	}

	public void SetBase(int round)
	{
		CurrentBase = round;

		if (m_bar != null && m_barInitialised)
			m_bar.SetNewValue(CurrentBase);
	}

	/// <summary>
	/// Ends the bar's move at once. True when nothing was left to skip, so the screen may go on.
	/// </summary>
	public bool SkipAll()
	{
		if (m_bar == null || !m_bar.gameObject.activeInHierarchy)
			return true;

		bool moving = m_bar.IsFilling;
		if (moving)
			m_bar.FinishFill();

		return !moving;
	}
}
