/*
 * Packs a dead unit's control, class, hero flag and GameObject into a UnitDied event; UnityEngine
 * is needed only for the GameObject field.
 */
using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// A unit (or hero) died.
	/// </summary>
	public class EventUnitDied : Event
	{
		public UnitControl m_control;
		public UnitClass m_class;
		public bool m_isHero;
		public GameObject m_gameObject;

		public EventUnitDied(UnitControl in_control, UnitClass in_class, bool in_isHero, GameObject in_gameObject) : base(eEvent.UnitDied)
		{
			m_control = in_control;
			m_class = in_class;
			m_isHero = in_isHero;
			m_gameObject = in_gameObject;
		}
	}
}
