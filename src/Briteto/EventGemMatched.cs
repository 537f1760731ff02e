/*
 * Packs one gem match into a GemMatched event: the gem type, how many gems were removed, the
 * accumulated combo count, and the player and special flags.
 */
namespace Briteto
{
	/// <summary>
	/// Gems removed by a match.
	/// </summary>
	public class EventGemMatched : Event
	{
		public GemType m_gemType;
		public int m_count;
		public int m_accumCombo;
		public bool m_isPlayer;
		public bool m_special;

		public EventGemMatched(GemType in_gemType, int in_count, int in_accumCombo, bool in_isPlayer, bool in_special) : base(eEvent.GemMatched)
		{
			m_gemType = in_gemType;
			m_count = in_count;
			m_accumCombo = in_accumCombo;
			m_isPlayer = in_isPlayer;
			m_special = in_special;
		}
	}
}
