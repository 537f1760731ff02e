using System;
using System.Collections;
using UnityEngine;

namespace Briteto
{
	/// <summary>
	/// Runs the game's link to its server (Web.serverSite). Waits for ConnectionChecker's first
	/// answer: offline, it posts GameOffline and User loads from PlayerPrefs; online, it logs in
	/// (version, account check or creation, login, server time), hands the login reply to
	/// User.LoadData and keeps the session alive. Web reports failed queries to NetworkError.
	/// The global name NetworkManager is this class (every caller has `using Briteto;`).
	/// </summary>
	public class NetworkManager : MonoBehaviour
	{
		public enum NetworkResult
		{
			None,		// the query finished without an answer to judge
			Success,
			Fail,
		}

		public delegate void NetworkResultCallback( NetworkResult in_result );

		public static NetworkManager Instance { get; private set; }

		// Seconds between two userKeepConnectionAlive queries while online.
		public float m_keepAliveTime = 300f;

		// The session the server gave at login; Web adds it to every query (?s=). Null until then.
		public string phpSessionID;

		// The state of the link. Offline until a check has answered; FakeOffline while a lost
		// connection is being retried (uiConnectMessage), so Web shows no further error popups.
		public Network network = Network.Offline;

		// Why the link went down (Offline or Maintenance); the reconnect notice shows it.
		public Network m_lastState = Network.Offline;

		// Unix seconds (UTC) of the last time answer, or of the device clock until the server has
		// answered.
		public int serverTime;

		private float m_serverTimeReceived;
		private float m_nextKeepAlive;
		private bool m_loggingIn;
		private EventManager m_eventManager;

		public Network NetworkMode
		{
			get { return network; }
		}

		/// <summary>
		/// Seconds since serverTime was received.
		/// </summary>
		public float timeSinceServerTime
		{
			get { return Time.unscaledTime - m_serverTimeReceived; }
		}

		private void Awake()
		{
			Instance = this;
			SetServerTime( (int)( DateTime.UtcNow - new DateTime( 1970, 1, 1, 0, 0, 0, DateTimeKind.Utc ) ).TotalSeconds );
		}

		private void Start()
		{
			m_eventManager = EventManager.Instance;
		}

		private void Update()
		{
			ReadServerEvents();

			while( m_eventManager.HasEvent( eEvent.ConnectionOnline, GetInstanceID() ) )
			{
				m_eventManager.NextEvent( eEvent.ConnectionOnline, GetInstanceID() );
				if( phpSessionID == null )
				{
					if( m_loggingIn == false )
					{
						StartCoroutine( Login() );
					}
				}
				else if( network == Network.Offline || network == Network.FakeOffline )
				{
					ResumeNetwork();
				}
			}

			while( m_eventManager.HasEvent( eEvent.ConnectionOffline, GetInstanceID() ) )
			{
				m_eventManager.NextEvent( eEvent.ConnectionOffline, GetInstanceID() );
				if( network == Network.Online )
				{
					m_lastState = Network.Offline;
					network = Network.Offline;
				}
				// User loads from PlayerPrefs if it has not loaded yet.
				m_eventManager.AddEvent( new Event( eEvent.GameOffline ) );
			}

			if( network == Network.Online && Time.unscaledTime >= m_nextKeepAlive )
			{
				m_nextKeepAlive = Time.unscaledTime + m_keepAliveTime;
				StartCoroutine( new Web().UserKeepConnectionAlive() );
			}
		}

		/// <summary>
		/// Web posts these just before it calls NetworkError; they tell why the query failed.
		/// </summary>
		private void ReadServerEvents()
		{
			while( m_eventManager.HasEvent( eEvent.GameMaintenance, GetInstanceID() ) )
			{
				m_eventManager.NextEvent( eEvent.GameMaintenance, GetInstanceID() );
				m_lastState = Network.Maintenance;
			}
			while( m_eventManager.HasEvent( eEvent.ServerIssues, GetInstanceID() ) )
			{
				m_eventManager.NextEvent( eEvent.ServerIssues, GetInstanceID() );
				m_lastState = Network.Offline;
			}
		}

		private IEnumerator Login()
		{
			m_loggingIn = true;

			Web web = new Web();
			yield return StartCoroutine( web.GetVersion() );
			if( QueryFailed( web ) )
			{
				LoginFailed();
				yield break;
			}
			TDebug.Log( "NetworkManager: server version " + web.json["Version"].Value + ", client version " + VersionManager.Instance.version );

			string uniqId = SystemInfo.deviceUniqueIdentifier;

			web = new Web();
			yield return StartCoroutine( web.UserCheckIDExists( uniqId ) );
			if( web.queryFailed || web.json == null )
			{
				LoginFailed();
				yield break;
			}
			// The answer's result tells whether this device has an account.
			if( web.json["result"].AsBool == false )
			{
				TDebug.Log( "NetworkManager: creating an account for " + uniqId );
				web = new Web();
				yield return StartCoroutine( web.UserCreateAccount( uniqId, string.Empty ) );
				if( QueryFailed( web ) )
				{
					LoginFailed();
					yield break;
				}
			}

			Web login = new Web();
			yield return StartCoroutine( login.UserLogin( uniqId ) );
			if( QueryFailed( login ) )
			{
				LoginFailed();
				yield break;
			}
			phpSessionID = login.json["SessionID"].Value;

			web = new Web();
			yield return StartCoroutine( web.GetServerTime() );
			if( QueryFailed( web ) )
			{
				LoginFailed();
				yield break;
			}
			SetServerTime( web.json["ServerTime"].AsInt );

			m_lastState = Network.Online;
			network = Network.Online;
			m_nextKeepAlive = Time.unscaledTime + m_keepAliveTime;
			m_loggingIn = false;
			TDebug.Log( "NetworkManager: logged in as " + login.json["UserID"].AsInt );

			User.Instance.LoadData( login );
		}

		private bool QueryFailed( Web in_web )
		{
			return in_web.queryFailed || in_web.json == null || in_web.json["result"].AsBool == false;
		}

		/// <summary>
		/// The game goes on offline; a failed query has already told the player through Web.
		/// </summary>
		private void LoginFailed()
		{
			TDebug.LogWarning( "NetworkManager: login failed, playing offline" );
			ReadServerEvents();
			phpSessionID = null;
			network = m_lastState == Network.Maintenance ? Network.Maintenance : Network.Offline;
			m_loggingIn = false;
			m_eventManager.AddEvent( new Event( eEvent.GameOffline ) );
		}

		private void SetServerTime( int in_time )
		{
			serverTime = in_time;
			m_serverTimeReceived = Time.unscaledTime;
		}

		/// <summary>
		/// Unix seconds now, by the server's clock when it has answered.
		/// </summary>
		public int GetCurrentTime()
		{
			return serverTime + (int)timeSinceServerTime;
		}

		/// <summary>
		/// Web calls this when a query fails (not while FakeOffline). A login in progress fails on
		/// its own; a lost session goes FakeOffline while the reconnect notice retries.
		/// </summary>
		public void NetworkError()
		{
			ReadServerEvents();
			if( network == Network.Online )
			{
				network = Network.FakeOffline;
				uiConnectMessage.Instance.BeginAttempts( string.Empty, string.Empty );
			}
		}

		/// <summary>
		/// The server answers again (uiConnectMessage or ConnectionChecker found it back).
		/// </summary>
		public void ResumeNetwork()
		{
			m_lastState = Network.Online;
			network = Network.Online;
			m_nextKeepAlive = Time.unscaledTime + m_keepAliveTime;
		}

		/// <summary>
		/// Uploads the user's data (Web.UserUpdate) and reports how it went.
		/// </summary>
		public IEnumerator UpdateUserData( string[] in_mapData, NetworkResultCallback in_callback )
		{
			Web web = new Web();
			yield return StartCoroutine( web.UserUpdate( in_mapData ) );

			NetworkResult result = NetworkResult.None;
			if( web.queryFailed || ( web.queryReady && QueryFailed( web ) ) )
			{
				result = NetworkResult.Fail;
			}
			else if( web.queryReady )
			{
				result = NetworkResult.Success;
			}
			in_callback( result );
		}

		/// <summary>
		/// Asks the player's friends to revive a hero (-1: no hero needs them any more).
		/// </summary>
		public void UserSendReviveRequest( int in_heroId )
		{
			if( network == Network.Online )
			{
				StartCoroutine( new Web().UserSendReviveRequest( in_heroId ) );
			}
		}

		/// <summary>
		/// Whether the platform's game services (achievements) can be reached: they need the game
		/// online.
		/// </summary>
		public bool PlatformConnected()
		{
			return network == Network.Online;
		}
	}
}
