namespace Briteto
{
	/// <summary>
	/// The spell equip popup: opened for a slot, or closed/accepted with a spell.
	/// </summary>
	public class EventSpellEquipPopup : Event
	{
		public uiEventAction m_action;
		public Spell m_spell;
		public int m_slot;

		public EventSpellEquipPopup(Spell in_spell, uiEventAction in_action) : base(eEvent.SpellPopupMenu)
		{
			m_spell = in_spell;
			m_action = in_action;
			m_slot = -1;
		}

		public EventSpellEquipPopup(uiEventAction in_action, int in_slot) : base(eEvent.SpellPopupMenu)
		{
			m_action = in_action;
			m_slot = in_slot;
			m_spell = Spell.None;
		}
	}
}
