namespace Briteto
{
	/// <summary>
	/// A hero died; m_damage is the hit that killed it.
	/// </summary>
	public class EventHeroDied : Event
	{
		public UnitClass m_class;
		public UnitControl m_controller;
		public Damage m_damage;

		public EventHeroDied(UnitClass in_class, UnitControl in_controller, Damage in_damage) : base(eEvent.HeroDied)
		{
			m_class = in_class;
			m_controller = in_controller;
			m_damage = in_damage;
		}
	}
}
