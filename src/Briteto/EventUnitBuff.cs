namespace Briteto
{
	/// <summary>
	/// Buffs the player's units by m_value percent, on the heroes, the plain units or all.
	/// </summary>
	public class EventUnitBuff : Event
	{
		public enum Target
		{
			All,
			Heros,
			Units,
		}

		public enum Buff
		{
			All,
		}

		public int m_value;
		public Target m_target;
		public Buff m_buff;

		public EventUnitBuff(int in_value, Target in_target, Buff in_buff) : base(eEvent.UnitBuff)
		{
			m_value = in_value;
			m_target = in_target;
			m_buff = in_buff;
		}
	}
}
