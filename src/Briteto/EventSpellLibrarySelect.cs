namespace Briteto
{
	/// <summary>
	/// A spell was selected in the library.
	/// </summary>
	public class EventSpellLibrarySelect : Event
	{
		public Spell m_spell;

		public EventSpellLibrarySelect(Spell in_spell) : base(eEvent.SpellLibrarySelected)
		{
			m_spell = in_spell;
		}
	}
}
