/*
 * Packs a spell, the UnitControl that cast it and a cooldown time into a SpellCast event.
 */
namespace Briteto
{
	/// <summary>
	/// A hero cast a spell.
	/// </summary>
	public class EventSpellCast : Event
	{
		public Spell m_spell;
		public UnitControl m_controller;
		public float m_cooldownTime;

		public EventSpellCast(Spell in_spell, UnitControl in_controller, float in_cooldownTime) : base(eEvent.SpellCast)
		{
			m_spell = in_spell;
			m_controller = in_controller;
			m_cooldownTime = in_cooldownTime;
		}
	}
}
