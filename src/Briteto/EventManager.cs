using System.Collections.Generic;
using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// The game's message board. Anyone posts with AddEvent; listeners poll each frame with
	/// HasEvent/NextEvent (or GetEvents) under their own id (GetInstanceID()).
	///
	/// Delivery: every listener reads every event of a kind once, in the order posted, whatever the
	/// others have read.
	///
	/// Retention: an event is kept for the rest of the frame it is posted in and the whole next
	/// frame, then dropped. Listeners poll from Update, LateUpdate or a NewUpdate that a manager
	/// drives, in no fixed script order, so an event posted during a frame can come after a
	/// listener's poll of that frame; the next frame gives that listener its turn. The callers need
	/// no more than that, and some need no less:
	/// - a listener reads what was posted just before its first poll, e.g. the results panel that
	///   is switched on in the frame its BattleResult is posted;
	/// - nothing old is handed on: a pooled unit or a screen coming back later does not replay the
	///   GameState and buff events of earlier rounds, and a loop that stops without reading
	///   holds up that listener for those frames only.
	/// </summary>
	public class EventManager : MonoBehaviour
	{
		public static EventManager Instance { get; private set; }

		private class PostedEvent
		{
			public Event m_event;
			public int m_frame;
			public long m_number;
		}

		// Per kind, the events still kept, oldest first.
		private Dictionary<eEvent, List<PostedEvent>> m_events = new Dictionary<eEvent, List<PostedEvent>>();
		// Per kind and listener, the number of the last event that listener read.
		private Dictionary<long, long> m_lastRead = new Dictionary<long, long>();
		private long m_nextNumber = 1;

		private void Awake()
		{
			Instance = this;
		}

		public void AddEvent(Event in_event)
		{
			List<PostedEvent> list = GetList(in_event.m_type);
			PostedEvent posted = new PostedEvent();
			posted.m_event = in_event;
			posted.m_frame = Time.frameCount;
			posted.m_number = m_nextNumber++;
			list.Add(posted);
		}

		public bool HasEvent(eEvent in_type, int in_listenerId)
		{
			return FirstUnread(in_type, in_listenerId) >= 0;
		}

		/// <summary>
		/// The oldest event of this kind the listener has not read yet, now marked as read; null if
		/// there is none.
		/// </summary>
		public Event NextEvent(eEvent in_type, int in_listenerId)
		{
			int index = FirstUnread(in_type, in_listenerId);
			if (index < 0)
			{
				return null;
			}

			PostedEvent posted = m_events[in_type][index];
			m_lastRead[Key(in_type, in_listenerId)] = posted.m_number;
			return posted.m_event;
		}

		/// <summary>
		/// Every event of this kind the listener has not read yet, oldest first, all now marked as
		/// read.
		/// </summary>
		public Event[] GetEvents(eEvent in_type, int in_listenerId)
		{
			int index = FirstUnread(in_type, in_listenerId);
			if (index < 0)
			{
				return new Event[0];
			}

			List<PostedEvent> list = m_events[in_type];
			Event[] events = new Event[list.Count - index];
			for (int i = index; i < list.Count; i++)
			{
				events[i - index] = list[i].m_event;
			}
			m_lastRead[Key(in_type, in_listenerId)] = list[list.Count - 1].m_number;
			return events;
		}

		private int FirstUnread(eEvent in_type, int in_listenerId)
		{
			List<PostedEvent> list = GetList(in_type);
			DropOld(list);

			long lastRead;
			if (!m_lastRead.TryGetValue(Key(in_type, in_listenerId), out lastRead))
			{
				lastRead = 0;
			}

			for (int i = 0; i < list.Count; i++)
			{
				if (list[i].m_number > lastRead)
				{
					return i;
				}
			}
			return -1;
		}

		private void DropOld(List<PostedEvent> in_list)
		{
			int oldestKeptFrame = Time.frameCount - 1;
			int count = 0;
			while (count < in_list.Count && in_list[count].m_frame < oldestKeptFrame)
			{
				count++;
			}
			if (count > 0)
			{
				in_list.RemoveRange(0, count);
			}
		}

		private List<PostedEvent> GetList(eEvent in_type)
		{
			List<PostedEvent> list;
			if (!m_events.TryGetValue(in_type, out list))
			{
				list = new List<PostedEvent>();
				m_events.Add(in_type, list);
			}
			return list;
		}

		private static long Key(eEvent in_type, int in_listenerId)
		{
			return ((long)in_type << 32) | (uint)in_listenerId;
		}
	}
}
