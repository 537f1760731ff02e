using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Asks the army to raise a skeleton at a position.
	/// </summary>
	public class EventSpawnSkelly : Event
	{
		public bool m_isPlayer;
		public Vector3 m_position;

		public EventSpawnSkelly(bool in_isPlayer, Vector3 in_position) : base(eEvent.SpawnSkelly)
		{
			m_isPlayer = in_isPlayer;
			m_position = in_position;
		}
	}
}
