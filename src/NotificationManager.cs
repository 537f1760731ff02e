using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Local notifications (the reminders for a knocked-out hero and for a player away for days).
/// Each is kept under its id with the time it falls due; CancelID drops the pending ones of an
/// id. The device's notification tray is not part of the game: a notification that falls
/// due while the game runs is written to the game log.
/// </summary>
public class NotificationManager : MonoBehaviour
{
	public static NotificationManager Instance { get; private set; }

	private class Notification
	{
		public int m_id;
		public float m_dueTime;	// Time.realtimeSinceStartup
		public string m_title;
		public string m_body;
	}

	private List<Notification> m_pending = new List<Notification>();

	private void Awake()
	{
		Instance = this;
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	private void Update()
	{
		float now = Time.realtimeSinceStartup;
		for( int i = m_pending.Count - 1; i >= 0; i-- )
		{
			if( now >= m_pending[i].m_dueTime )
			{
				Notification due = m_pending[i];
				m_pending.RemoveAt( i );
				TDebug.Log( "Notification " + due.m_id + ": " + due.m_title + " - " + due.m_body );
			}
		}
	}

	public void LocalNotification( int id, int delayInSeconds, string title, string body )
	{
		if( User.Instance.PlayerPrefsNotificationsEnabled == false )
		{
			return;
		}

		Notification notification = new Notification();
		notification.m_id = id;
		notification.m_dueTime = Time.realtimeSinceStartup + delayInSeconds;
		notification.m_title = title;
		notification.m_body = body;
		m_pending.Add( notification );
	}

	public void CancelID( int id )
	{
		m_pending.RemoveAll( n => n.m_id == id );
	}
}
