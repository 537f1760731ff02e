namespace Briteto
{
	/// <summary>
	/// Mana given by a fragment.
	/// </summary>
	public class EventManaAdd : Event
	{
		public int m_mana;

		public EventManaAdd(int in_mana) : base(eEvent.ManaAdd)
		{
			m_mana = in_mana;
		}
	}
}
