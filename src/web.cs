/*
 * Sends the game's requests to one server endpoint and turns each reply into a status plus a
 * parsed JSON tree. Each public request coroutine joins the static QueryQueue and waits until it
 * is at the head, so only one request is in flight at a time. It then builds a form whose names
 * and values pass through Crypt.SimpleTripleDes and sends it. WaitForResponse, run on
 * NetworkManager, sets queryFailed and errorCode and may call ForceGameOffline. CheckQuery then
 * parses the reply into json, sets queryReady and dequeues to release the next request. Callers
 * wait for the coroutine, then read those fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using SimpleJSON;
using Briteto;
using Boomlagoon.JSON;


using Briteto.Story;

//====================================================================================
// Web
//====================================================================================

public class Web
{
	/// <summary>
	/// Outcome of the last query on this instance. None means the reply passed every check in
	/// WaitForResponse. Count comes after the real values, and ForceGameOffline takes no action for
	/// it, just as for None.
	/// </summary>
	[Serializable()]
	public enum WebQueryError : int
	{
		None = 0,
		Timeout,
		ServerSide,
		Maintenance,
		EmptyResponse,
		Count
	}
	public static System.String ERRCODE_TIMEOUT = "timeout";
	public static System.String ERRCODE_NONE = System.String.Empty;
	/// <summary>
	/// Process-wide log of every command name sent, one per line, appended by AddCommandLog.
	/// Nothing here clears it.
	/// </summary>
	public static System.String commandList = System.String.Empty;
	/// <summary>
	/// Base address that url is built from. It is read when each instance is created, so changing
	/// it affects only Web objects made afterwards.
	/// </summary>
	public static System.String serverSite = "http://gameserver.example";// OFFICIAL LIVE

	/// <summary>
	/// Set false when a request reaches the head of the queue. It becomes true only after
	/// CheckQuery parses an accepted reply, or when an achievement callback fires. It stays false
	/// on any failure, so callers should read queryFailed as well.
	/// </summary>
	public bool queryReady;
	/// <summary>
	/// Written in every branch of WaitForResponse, so once a request completes it describes that
	/// request alone. errorCode gives the reason when it is true.
	/// </summary>
	public bool queryFailed;
	/// <summary>
	/// Root of the last parsed reply. When the current query fails, JSONParse is skipped and this
	/// still holds the tree from an earlier query.
	/// </summary>
	public JSONNode json = null;

	// stores the latest command that was sent == useful for debugging
	public string lastCommand;
	public WebQueryError errorCode;

	// Web server queue
	public static Queue<Web> QueryQueue = new Queue<Web>();

	/// <summary>
	/// Initialised before the constructor body runs; the constructor may then append the session
	/// query string. After that the address is fixed for this instance.
	/// </summary>
	private String url = serverSite + "/index.php";

	/// <summary>
	/// Client-side limit in seconds. WaitForResponse measures it with Time.time, so it counts
	/// scaled game time.
	/// </summary>
	public float defaultTimeoutTime = 15.0f;
	/// <summary>
	/// Filled only by the ServerSide branch of WaitForResponse. A later successful query does not
	/// clear it.
	/// </summary>
	public string wwwErrorString = String.Empty;

	//--------------------------------------------------------------------------------
	private void OfflineMode(String error)//--------------------------------------------------------------------------------
	{
		// The body is the fixed message, a newline, then the error text passed in.
		DialogPopup("Cannot connect to network", "Please connect to a Wi-fi or Moblie network.\n" + error);
	}

	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------
	private void DialogPopup(String title, String body)
	{
		AndroidMessage.Create(title, body);
		return;
	}

	//--------------------------------------------------------------------------------
	public Web()//--------------------------------------------------------------------------------
	{
		// set the session ID
		if(NetworkManager.Instance.phpSessionID != null)
		{
			// The session ID is read once, at construction. With ID abc the address ends in
			// index.php?s=abc; a null ID leaves the bare address.
			url += "?s=" + NetworkManager.Instance.phpSessionID;
		}
	}
	//--------------------------------------------------------------------------------
	private IEnumerator WaitForResponse(WWW www)//--------------------------------------------------------------------------------
	{
		// Polls once per frame until the download finishes, reports an error, or
		// defaultTimeoutTime passes. It then sorts the result into queryFailed and errorCode.
		// Example: with the 15 s limit, a reply still pending after 15.02 s leaves the loop with
		// elapsedTime >= 15 and is reported as a timeout.
		float startTime = Time.time;
		float elapsedTime = 0.0f;

		while(!www.isDone && !(www.error != null) && elapsedTime < defaultTimeoutTime)
		{
			yield return null;
			elapsedTime = Time.time - startTime;
		}

		LocalisationManager localMan = LocalisationManager.Instance;

		if(elapsedTime >= defaultTimeoutTime)
		{
			TDebug.LogWarning("WaitForResponse : client timeout elapsed time == " + elapsedTime);
			queryFailed = true;
			errorCode = WebQueryError.Timeout;
			ForceGameOffline(errorCode, localMan.GetString("ui_connection_ctimeout_title"), localMan.GetString("ui_connection_ctimeout_body") + elapsedTime.ToString(".##"));
			www.Dispose();
		}
		else if (www.error != null)
		{
			// Transport or HTTP failure. The message is kept in wwwErrorString and also becomes
			// the popup body.
			TDebug.LogWarning("WaitForResponse " + lastCommand + ": error == " + www.error);
			queryFailed = true;
			errorCode = WebQueryError.ServerSide;
			wwwErrorString = www.error;
			ForceGameOffline(errorCode, localMan.GetString("ui_connection_error_title"), www.error);
		}
		else
		{
			string wwwText = www.text.Trim();
			wwwText = Crypt.SimpleTripleDesDecrypt(wwwText);
			// Each test is a case-sensitive substring match on the whole decrypted body, tried in
			// this order. Any reply containing timeout anywhere counts as a server timeout, even
			// if it also contains maintenance.
			if (wwwText.Contains("timeout"))
			{
				TDebug.Log("WaitForResponse : server timeout :" + lastCommand);
				queryFailed = true;
				errorCode = WebQueryError.Timeout;
				ForceGameOffline(errorCode, localMan.GetString("ui_connection_stimeout_title"), localMan.GetString("ui_connection_stimeout_body"));
			}
			else if (wwwText.Contains("maintenance"))
			{
				TDebug.LogError("WaitForResponse : maintenance :" + lastCommand);
				queryFailed = true;
				errorCode = WebQueryError.Maintenance;
				ForceGameOffline(errorCode, localMan.GetString("ui_connection_maintenance_title"), localMan.GetString("ui_connection_maintenance_body"));
			}
			else if (wwwText == System.String.Empty)
			{
				// Reached only when the trimmed, decrypted body is exactly empty.
				TDebug.LogError("Web query returned empty : " + lastCommand);
				queryFailed = true;
				errorCode = WebQueryError.EmptyResponse;
				ForceGameOffline(errorCode, localMan.GetString("ui_connection_empty_title"), localMan.GetString("ui_connection_empty_body"));
			}
			else
			{
				// Only this branch clears queryFailed, which is what lets CheckQuery parse the
				// body.
				queryFailed = false;
				errorCode = WebQueryError.None;
			}
		}
	}

	void ForceGameOffline(WebQueryError reason, string title = "", string body = "")//--------------------------------------------------------------------------------
	{
		// Maintenance posts GameMaintenance, and the three transport-style errors post
		// ServerIssues. In both cases NetworkError is skipped when NetworkMode is FakeOffline, so
		// only the event is raised. None and Count fall through to default and do nothing.
		switch(reason)
		{
		case WebQueryError.Maintenance:
		{
			EventManager.Instance.AddEvent(new Briteto.Event(eEvent.GameMaintenance));
			if(NetworkManager.Instance.NetworkMode != Briteto.Network.FakeOffline)
			{
				NetworkError(title, body);
			}
		}
		break;
		case WebQueryError.Timeout:
		case WebQueryError.ServerSide:
		case WebQueryError.EmptyResponse:
			EventManager.Instance.AddEvent(new Briteto.Event(eEvent.ServerIssues));
			if(NetworkManager.Instance.NetworkMode != Briteto.Network.FakeOffline)
			{
				NetworkError(title, body);
			}
			break;
		default:
			break;
		}
	}
	void NetworkError(string title, string body)//--------------------------------------------------------------------------------
	{
		// NetworkManager and ConnectionChecker are told the connection is lost before the popup
		// with the given title and body is shown.
		NetworkManager.Instance.NetworkError();
		ConnectionChecker.Instance.AssertConnection(false);
		uiPopupMessage.CreatePopupMessage(title, body, new Vector3(0f, 0f, -45f));
	}

	//--------------------------------------------------------------------------------
	public IEnumerator HeroRevived(System.String userUniqId)//--------------------------------------------------------------------------------
	{
		// Sequence shared by every query below: join QueryQueue and yield a frame at a time until
		// this instance is at the head. Then build the form, log the command, send, and wait.
		// Finally hand the WWW to CheckQuery, which dequeues. Web is not a MonoBehaviour, so the
		// wait runs through NetworkManager's StartCoroutine. Yielding that Coroutine suspends this
		// method until the wait ends.
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}

		// Cleared only once this instance reaches the head, so a caller polling queryReady sees
		// false while the request is in flight.
		queryReady = false;

		WWWForm wform = new WWWForm();
		// The a field selects the server action. WWWAddFieldCrypt passes both the name and the
		// value through Crypt.SimpleTripleDes.
		WWWAddFieldCrypt(ref wform, "a", "reviveCheck");
		WWWAddFieldCrypt(ref wform, "uniqId", userUniqId);

		lastCommand = "ReviveCheck";
		AddCommandLog();

		// The WWW constructor starts the POST at once; WaitForResponse only watches it.
		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator SetPushID(System.String userUniqId, System.String pushID)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "addPushID");
		WWWAddFieldCrypt(ref wform, "uniqId", userUniqId);
		WWWAddFieldCrypt(ref wform, "pushId", pushID);
		// The platform value is the constant android for every push ID sent.
		WWWAddFieldCrypt(ref wform, "platform", "android");

		lastCommand = "AddPushID";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}
	//--------------------------------------------------------------------------------
	public IEnumerator ForceDeviceID(System.String userUniqId, System.String appleId, System.String googleId, System.String facebookId)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "migrateDevice");
		// The account ID comes from the current User, not from a parameter. The three migrate
		// requests send identical fields and differ only in the action name.
		WWWAddFieldCrypt(ref wform, "accId", User.Instance.m_playerId.ToString());
		WWWAddFieldCrypt(ref wform, "uniqId", userUniqId);
		WWWAddFieldCrypt(ref wform, "appleId", appleId);
		WWWAddFieldCrypt(ref wform, "googleId", googleId);
		WWWAddFieldCrypt(ref wform, "facebookId", facebookId);

		lastCommand = "MigrateDevice";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}
	//--------------------------------------------------------------------------------
	public IEnumerator ForcePlatformID(System.String userUniqId, System.String appleId, System.String googleId, System.String facebookId)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		// Same payload as ForceDeviceID; only the action name migratePlatform differs.
		WWWAddFieldCrypt(ref wform, "a", "migratePlatform");
		WWWAddFieldCrypt(ref wform, "accId", User.Instance.m_playerId.ToString());
		WWWAddFieldCrypt(ref wform, "uniqId", userUniqId);
		WWWAddFieldCrypt(ref wform, "appleId", appleId);
		WWWAddFieldCrypt(ref wform, "googleId", googleId);
		WWWAddFieldCrypt(ref wform, "facebookId", facebookId);

		lastCommand = "MigratePlatform";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}
	//--------------------------------------------------------------------------------
	public IEnumerator ForceFacebookID(System.String userUniqId, System.String appleId, System.String googleId, System.String facebookId)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		// Same payload as the other migrate requests, under the migrateFacebook action.
		WWWAddFieldCrypt(ref wform, "a", "migrateFacebook");
		WWWAddFieldCrypt(ref wform, "accId", User.Instance.m_playerId.ToString());
		WWWAddFieldCrypt(ref wform, "uniqId", userUniqId);
		WWWAddFieldCrypt(ref wform, "appleId", appleId);
		WWWAddFieldCrypt(ref wform, "googleId", googleId);
		WWWAddFieldCrypt(ref wform, "facebookId", facebookId);

		lastCommand = "MigrateFacebook";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}
	//--------------------------------------------------------------------------------
	//--------------------------------------------------------------------------------
	public IEnumerator GetVersion()//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		// Sends only the action. The caller reads the answer from json after CheckQuery.
		WWWAddFieldCrypt(ref wform, "a", "version");
		
		lastCommand = "GetVersion";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserCheckIDExists(System.String userUniqId)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userCheckIDExists");
		WWWAddFieldCrypt(ref wform, "uniqId", userUniqId);
		// WWWAddFieldCrypt skips encryption for empty strings, so these three fields reach the
		// server as empty values under encrypted names.
		WWWAddFieldCrypt(ref wform, "appleId", System.String.Empty);
		WWWAddFieldCrypt(ref wform, "googleId", System.String.Empty);
		WWWAddFieldCrypt(ref wform, "facebookId", System.String.Empty);
		
		lastCommand = "UserCheckIDExists";
		AddCommandLog();


		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserCheckAccIDExists(int accID)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userCheckAccIDExists");
		// Uses the int overload, which always encrypts the decimal text. An ID of 0 is therefore
		// sent encrypted, unlike an empty string.
		WWWAddFieldCrypt(ref wform, "accID", accID);

		lastCommand = "UserCheckAccIDExists";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserCreateAccount(System.String userUniqId, System.String push)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userCreateAccount");
		WWWAddFieldCrypt(ref wform, "uniqId", userUniqId);

		// pushID
		WWWAddFieldCrypt(ref wform, "appleId", String.Empty);
		WWWAddFieldCrypt(ref wform, "googleId", String.Empty);
		WWWAddFieldCrypt(ref wform, "facebookId", String.Empty);
		// Only the Android push slot carries data. The iOS slot and the three platform IDs are
		// sent as empty values.
		WWWAddFieldCrypt(ref wform, "androidPushId", push);
		WWWAddFieldCrypt(ref wform, "iosPushId", String.Empty);

		lastCommand = "UserCreateAccount";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserDelete(System.String id)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userDeleteAccount");
		// The given ID goes in the uniqId field, the same field the login and create requests use.
		WWWAddFieldCrypt(ref wform, "uniqId", id);

		lastCommand = "UserDeleteAccount";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserLogin(int userID)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userForceLogin");
		// Converted to text and sent through the string overload, so a user ID of 0 becomes "0"
		// and is still encrypted.
		WWWAddFieldCrypt(ref wform, "userID", userID.ToString());

		lastCommand = "UserForceLogin";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserLogin(System.String userUniqId)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userLogin");
		WWWAddFieldCrypt(ref wform, "uniqId", userUniqId);
		WWWAddFieldCrypt(ref wform, "appleId", System.String.Empty);
		WWWAddFieldCrypt(ref wform, "googleId", System.String.Empty);
		WWWAddFieldCrypt(ref wform, "facebookId", System.String.Empty);

		lastCommand = "UserLogin";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));
		// Gated by m_logNetworkMessages. It runs before CheckQuery, so it logs even when the query
		// failed.
		if(Settings.Instance.m_logNetworkMessages)
		{
			TDebug.Log("User Login uniqId=" + userUniqId + "\n" + httpResponse);
		}

		CheckQuery(httpResponse);
	}
//--------------------------------------------------------------------------------
	public IEnumerator UserUpdate(string[] mapData)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		// The save payload is gathered from User and the manager singletons only after the queue
		// wait. It therefore reflects state when the request reaches the head, not when the
		// coroutine was started.
		string[] fragData = new string[(int)UnitClass.HeroUnitClassCount];
		string unitData = System.String.Empty;
		string mapString = System.String.Empty;
		
		System.String combatF = System.String.Empty;
		System.String gemF = "0";
		System.String spellF = "0";

		System.String spellData = System.String.Empty;
		System.String gemData = System.String.Empty;
		
		System.String tutData = System.String.Empty;
		
		User user = User.Instance;

		WWWForm wform = new WWWForm();

		// Each map entry is followed by a dot, so {"3","5"} becomes "3.5.". A null array gives an
		// empty string, which is then sent unencrypted.
		if(mapData != null)
		{
			foreach(string s in mapData)
			{
				mapString += s + ".";
			}
		}

		// One entry per hero class, indexed by UnitClass value. Each holds the equipped combat
		// fragment's longID, or "000" when none is equipped.
		for(int c = 0; c < (int)UnitClass.HeroUnitClassCount; ++c)
		{
			if(user.GetEquippedFragment((UnitClass)c, Fragment.Type.Combat) == null)
			{
				fragData[c] = "000";
			}
			else
			{
				fragData[c] = user.GetEquippedFragment((UnitClass)c, Fragment.Type.Combat).longID;
			}
		}

		// Six dot-terminated records in a fixed class order. Each is
		// unitLevel,heroLevel,downTime,spell0,spell1,spell2,fragment, with spells cast to int.
		// Example: levels 3 and 2, down time 0, spells 1,0,0 and no fragment give 3,2,0,1,0,0,000.
		unitData += user.m_redUnitLevel + "," + user.m_redHeroLevel + "," + user.m_redDownTime + "," +
			(int)user.GetSpell(0, UnitClass.Swordman) + "," + (int)user.GetSpell(1, UnitClass.Swordman) + "," + (int)user.GetSpell(2, UnitClass.Swordman) + "," + fragData[0] + ".";
		unitData += user.m_greenUnitLevel + "," + user.m_greenHeroLevel + "," + user.m_greenDownTime + "," +
			(int)user.GetSpell(0, UnitClass.Archer) + "," + (int)user.GetSpell(1, UnitClass.Archer) + "," + (int)user.GetSpell(2, UnitClass.Archer) + "," + fragData[1] + ".";
		unitData += user.m_blueUnitLevel + "," + user.m_blueHeroLevel + "," + user.m_blueDownTime + "," +
			(int)user.GetSpell(0, UnitClass.Infantry) + "," + (int)user.GetSpell(1, UnitClass.Infantry) + "," + (int)user.GetSpell(2, UnitClass.Infantry) + "," + fragData[2] + ".";
		unitData += user.m_purpleUnitLevel + "," + user.m_purpleHeroLevel + "," + user.m_purpleDownTime + "," +
			(int)user.GetSpell(0, UnitClass.Heavy) + "," + (int)user.GetSpell(1, UnitClass.Heavy) + "," + (int)user.GetSpell(2, UnitClass.Heavy) + "," + fragData[(int)UnitClass.Heavy] + ".";
		unitData += user.m_yellowUnitLevel + "," + user.m_yellowHeroLevel + "," + user.m_yellowDownTime + "," +
			(int)user.GetSpell(0, UnitClass.Thrower) + "," + (int)user.GetSpell(1, UnitClass.Thrower) + "," + (int)user.GetSpell(2, UnitClass.Thrower) + "," + fragData[4] + ".";
		unitData += user.m_cyanUnitLevel + "," + user.m_cyanHeroLevel + "," + user.m_cyanDownTime + "," +
			(int)user.GetSpell(0, UnitClass.Lancer) + "," + (int)user.GetSpell(1, UnitClass.Lancer) + "," + (int)user.GetSpell(2, UnitClass.Lancer) + "," + fragData[(int)UnitClass.Lancer] + ".";

		// Gem, tutorial and combat-fragment data come from each manager's own SaveString. gemF and
		// spellF are sent as the fixed text "0".
		gemData = GemManager.Instance.SaveString();
		
		tutData = TutorialManager.Instance.SaveString();		

		// save the combat fragments
		#region fragment stuff

		combatF = FragmentManager.Instance.SaveString();
		#endregion

		spellData = user.GetSpellSaveString();

		WWWAddFieldCrypt(ref wform, "a", "userUpdate");
		WWWAddFieldCrypt(ref wform, "userId", user.m_playerId);
		WWWAddFieldCrypt(ref wform, "gold", user.m_gold);
		WWWAddFieldCrypt(ref wform, "medallion", user.Medallions);
		WWWAddFieldCrypt(ref wform, "unitData", unitData);
		WWWAddFieldCrypt(ref wform, "cfragData", combatF);
		WWWAddFieldCrypt(ref wform, "gfragData", gemF);
		WWWAddFieldCrypt(ref wform, "sfragData", spellF);
		WWWAddFieldCrypt(ref wform, "spellData", spellData);
		WWWAddFieldCrypt(ref wform, "mapData", mapString);
		WWWAddFieldCrypt(ref wform, "gemData", gemData);

		WWWAddFieldCrypt(ref wform, "tutData", tutData);
		
		lastCommand = "UserUpdate";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserLogout()//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userLogout");

		lastCommand = "UserLogout";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserKeepConnectionAlive()//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		// Goes through the same queue, so a keep-alive waits behind any query already pending.
		WWWAddFieldCrypt(ref wform, "a", "userKeepConnectionAlive");

		lastCommand = "UserKeepConnectionAlive";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	private void AddCommandLog()//--------------------------------------------------------------------------------
	{
		// Appends the lastCommand set just before this call. Because commandList is static,
		// entries from all instances appear in send order.
		commandList += lastCommand + "\n";
	}
	
	//--------------------------------------------------------------------------------
	public IEnumerator GetServerTime()//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "getServerTime");

		lastCommand = "getServerTime";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserGetFacebookFriendsInfo(string friends)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userGetFacebookFriendsInfo");
		WWWAddFieldCrypt(ref wform, "friends", friends);
		
		lastCommand = "userGetFacebookFriendsInfo";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserSetFacebookId(string facebookId)//--------------------------------------------------------------------------------
	{
		// Logged before queueing, so the line appears while the request may still be waiting
		// behind earlier queries.
		TDebug.Log("userSetFacebookId " + facebookId);

		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userSetFacebookId");
		WWWAddFieldCrypt(ref wform, "userId", User.Instance.m_playerId);
		WWWAddFieldCrypt(ref wform, "facebookId", facebookId);
		
		lastCommand = "userSetFacebookId";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserSendReviveRequest(int heroId)//--------------------------------------------------------------------------------
	{
		// Unlike the log in UserSetFacebookId, this one appears only when m_logNetworkMessages is
		// set.
		if(Settings.Instance.m_logNetworkMessages)
		{
			TDebug.Log("userSendReviveRequest ");
		}
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userSendReviveRequest");
		WWWAddFieldCrypt(ref wform, "heroId", heroId);
		
		lastCommand = "userSendReviveRequest";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		CheckQuery(httpResponse);
	}

	//--------------------------------------------------------------------------------
	public IEnumerator UserReviveFriend(int reviveID, UnitClass heroClassToRevive)//--------------------------------------------------------------------------------
	{
		TDebug.Log("userReviveFriend ");

		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		LocalisationManager localMan = LocalisationManager.Instance;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "userReviveFriend");
		WWWAddFieldCrypt(ref wform, "userId", reviveID);
		WWWAddFieldCrypt(ref wform, "subtitle", localMan.GetString("notification_revive_friend_subtitle"));
		// The alert is the localized format string with the hero's display name filled into its
		// first placeholder.
		WWWAddFieldCrypt(ref wform, "alert", string.Format(localMan.GetString("notification_revive_friend_message"), heroClassToRevive.AsHeroNameString()));
		
		lastCommand = "userReviveFriend";
		AddCommandLog();

		// The request starts in the constructor, the WWW is not kept, and the reply is not read.
		// As a result queryReady stays false and queryFailed keeps its earlier value. The dequeue
		// that follows lets the next queued query start while this one is still in flight.
		new WWW(url, wform);
		//DO NOT YIEILD HERE

		QueryQueue.Dequeue();
	}

	//--------------------------------------------------------------------------------
	public IEnumerator RunServerReceiptVerification(string in_receipt)//--------------------------------------------------------------------------------
	{
		QueryQueue.Enqueue(this);
		while(QueryQueue.Peek() != this)
		{
			yield return null;
		}
		queryReady = false;

		WWWForm wform = new WWWForm();
		WWWAddFieldCrypt(ref wform, "a", "runReceiptVerification");
		WWWAddFieldCrypt(ref wform, "receipt", in_receipt);
		

		// isDevelopment follows Debug.isDebugBuild, so the server can tell development builds
		// apart. The store field is always google.
		if(Debug.isDebugBuild)
		{
			WWWAddFieldCrypt(ref wform, "isDevelopment", "true");
		}
		else
		{
			WWWAddFieldCrypt(ref wform, "isDevelopment", "false");
		}
		
		WWWAddFieldCrypt(ref wform, "store", "google");
		WWWAddFieldCrypt(ref wform, "userId", User.Instance.m_playerId);

		lastCommand = "RunReceiptVerification";
		AddCommandLog();

		WWW httpResponse = new WWW(url, wform);
		yield return NetworkManager.Instance.StartCoroutine(WaitForResponse(httpResponse));

		// Logged after the wait whatever the outcome. Whether verification succeeded shows in
		// queryFailed and json.
		TDebug.Log("Server receipt validation complete");

		CheckQuery(httpResponse);
	}
	
	//--------------------------------------------------------------------------------
	private void CheckQuery(WWW httpResponse)//--------------------------------------------------------------------------------
	{
		// Parses only when WaitForResponse accepted the reply. The body is re-read from
		// httpResponse.text, then trimmed and decrypted again.
		if(!queryFailed)
		{
			string response = httpResponse.text;

			response = response.Trim();
			response = Crypt.SimpleTripleDesDecrypt(response);

			// Without a Settings instance the reply is neither parsed nor marked ready, so
			// queryReady stays false even on success.
			if(Settings.Instance != null)
			{
				if(Settings.Instance.m_logNetworkMessages)
				{
					TDebug.Log("Web:" + response);
				}
				JSONParse(response);
				queryReady = true;
			}
		}

		// Runs on success and failure alike. It removes the head of the queue, which is this
		// instance because the caller waited until Peek returned it.
		QueryQueue.Dequeue();
		httpResponse.Dispose();
	}

	//--------------------------------------------------------------------------------
	private void UnlockAchievementSucceeded(string achievementId, bool newlyUnlocked)//--------------------------------------------------------------------------------
	{
		// Both achievement callbacks only release a waiter on queryReady. Neither touches
		// queryFailed, so success and failure look the same to that waiter.
		queryReady = true;
	}

	//--------------------------------------------------------------------------------
	private void UnlockAchievementFailed(string achievementId, string error)//--------------------------------------------------------------------------------
	{		
		queryReady = true;
	}

	#region JSON array functions
	
	public static void ParseJSONArray2DAsFloat(float[,] outArray, JSONNode node)//--------------------------------------------------------------------------------
	{
		// The output array's size drives the loops, so the caller must size it beforehand. A
		// float[2,3] reads node[0][0..2] and then node[1][0..2]; extra JSON elements are ignored.
		for(int d0 = 0; d0 < outArray.GetLength(0); ++d0)
		{
			for(int d1 = 0; d1 < outArray.GetLength(1); ++d1)
			{
				outArray[d0,d1] = node.AsArray[d0].AsArray[d1].AsFloat;
			}
		}
	}
	
	//--------------------------------------------------------------------------------
	public static void ParseJSONArray2D(int[,] outArray, JSONNode node)//--------------------------------------------------------------------------------
	{
		// Same walk as the float version, but each element is converted with AsInt.
		for(int d0 = 0; d0 < outArray.GetLength(0); ++d0)
		{
			for(int d1 = 0; d1 < outArray.GetLength(1); ++d1)
			{
				outArray[d0,d1] = node.AsArray[d0].AsArray[d1].AsInt;
			}
		}
	}
	
	//--------------------------------------------------------------------------------
	public static void ParseJSONArray1D(int[] outArray, JSONNode node)//--------------------------------------------------------------------------------
	{
		// Fills outArray from the first Length elements of node. For example, an int[3] given
		// [4,5,6,7] receives 4, 5, 6.
		for(int d0 = 0; d0 < outArray.GetLength(0); ++d0)
		{
			outArray[d0] = node.AsArray[d0].AsInt;
		}
	}
	
	//--------------------------------------------------------------------------------
	public static void ParseJSONArray1DAsFloat(float[] outArray, JSONNode node)//--------------------------------------------------------------------------------
	{
		// Float counterpart of ParseJSONArray1D. Only as many elements as outArray holds are read.
		for(int d0 = 0; d0 < outArray.GetLength(0); ++d0)
		{
			outArray[d0] = node.AsArray[d0].AsFloat;
		}
	}
	#endregion
	

	//--------------------------------------------------------------------------------
	private void JSONParse(string response)//--------------------------------------------------------------------------------
	{
		// Keeps the whole tree in json for callers. The result flag is read, but queryReady and
		// queryFailed stay as CheckQuery and WaitForResponse set them.
		json = JSON.Parse(response);

		if( json != null )
		{
			JSONNode node = json["result"];

			if(node != null)
			{
				bool result = json["result"].AsBool;
				if(!result)
				{
				}
			}
		}

	}

	//+============================================================================
	// Secure the form fields
	//+============================================================================
	private void WWWAddFieldCrypt(ref WWWForm w, System.String name, System.String val)//--------------------------------------------------------------------------------
	{
		// The field name is always encrypted; the value only when it is not empty. An empty value
		// therefore reaches the server as an empty string.
		name = Crypt.SimpleTripleDes(name);
		
		if(val != System.String.Empty)
		{
			val = Crypt.SimpleTripleDes(val);
		}
		w.AddField(name, val);
	}

	//--------------------------------------------------------------------------------
	private void WWWAddFieldCrypt(ref WWWForm w, System.String name, int val)//--------------------------------------------------------------------------------
	{
		// The value is converted with ToString and always encrypted, so zero is sent encrypted
		// too.
		w.AddField(Crypt.SimpleTripleDes(name), Crypt.SimpleTripleDes(val.ToString()));
	}

	//--------------------------------------------------------------------------------
	private void WWWAddFieldCrypt(ref WWWForm w, System.String name, float val)//--------------------------------------------------------------------------------
	{
		// The text comes from float.ToString with no format or culture given, so the decimal
		// separator follows the device's current culture before encryption.
		w.AddField(Crypt.SimpleTripleDes(name), Crypt.SimpleTripleDes(val.ToString()));
	}
}
