namespace Briteto
{
	/// <summary>
	/// A boss has entered the battle.
	/// </summary>
	public class EventBossSpawned : Event
	{
		public Boss m_boss;

		public EventBossSpawned(Boss in_boss) : base(eEvent.BossSpawned)
		{
			m_boss = in_boss;
		}
	}
}
