namespace Briteto
{
	/// <summary>
	/// A combo made on the board (player) or rolled by the AI; the army spawns a unit from it.
	/// </summary>
	public class EventGemCombo : Event
	{
		public GemType m_gemType;
		public int m_combo;
		public int m_accumCombo;
		public bool m_isPlayer;
		public bool m_special;
		public bool m_rare;
		public int m_level;

		public EventGemCombo(GemType in_gemType, int in_combo, int in_accumCombo, bool in_isPlayer, bool in_special, bool in_rare, int in_level) : base(eEvent.GemCombo)
		{
			m_gemType = in_gemType;
			m_combo = in_combo;
			m_accumCombo = in_accumCombo;
			m_isPlayer = in_isPlayer;
			m_special = in_special;
			m_rare = in_rare;
			m_level = in_level;
		}
	}
}
