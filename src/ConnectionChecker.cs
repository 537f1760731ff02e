/*
 * Probes the server site with a web request in a coroutine and raises online or offline events
 * when connectivity changes, and also on the first probe. The checking flag keeps probes from
 * overlapping, and nextCheckTime spaces them. Update and ConnectedToNet start a probe once it is
 * due, but Update does so only while offline.
 */
using System.Collections;
using Briteto;
using UnityEngine;

public class ConnectionChecker : MonoBehaviour 
{
	private	bool			checking;
	private	float			nextCheckTime;
	public	float			checkFrequency = 60f;
	private	bool			connected		= true;
	private	bool			firstCheck		= true;
	private	float			timeout			= 5f;

	public static ConnectionChecker Instance { get; private set; }

	void Awake () 
	{
		Instance = this;
    }

    void Start ()
    {
        StartCoroutine( ConnectionCheck () );
	}

	void Update ()
	{
		if (!connected)
			CanCheckConnection();
	}

	public	bool ConnectedToNet()
	{
		CanCheckConnection();
		return connected;
	}

	public void AssertConnection(bool resetFirstTime = false)
	{
		// Resetting firstCheck makes the next probe raise an event regardless of the previous
		// state, and call SheetFetcher.Initialize again.
		if (resetFirstTime)
			firstCheck = true;

		StartCoroutine(ConnectionCheck());
	}

	private	void CanCheckConnection()
	{
		if (!checking && Time.time >= nextCheckTime)
			StartCoroutine(ConnectionCheck());
	}

	private	IEnumerator ConnectionCheck()
	{
		if (!checking)
		{
			checking = true;

            WWW request = new WWW(Web.serverSite );

			float timeTaken = 0;

			TDebug.Log("Connection checker coroutine began.");
			do
			{
				// The timeout counts accumulated frame deltaTime, so it runs in scaled game time.
				timeTaken += Time.deltaTime;
				yield return new WaitForEndOfFrame();
			} while(!request.isDone && timeTaken < timeout);

            if (string.IsNullOrEmpty ( request.error ) && timeTaken < timeout )
			{
				if (firstCheck || !connected)
					EventManager.Instance.AddEvent(new Event(eEvent.ConnectionOnline));
				connected = true;
			}
			else
			{
				if (firstCheck || connected)
					EventManager.Instance.AddEvent(new Event(eEvent.ConnectionOffline));
				connected = false;
			}
			// A request still pending at the timeout is aborted here.
			request.Dispose();
			if (firstCheck)
			{
				SheetFetcher.Initialize();
				firstCheck = false;
			}
			checking = false;
			// With checkFrequency at 60, the next probe is due 360 seconds later when online and
			// 60 seconds later when offline.
			nextCheckTime = Time.time + (connected ? (checkFrequency * 6) : checkFrequency);

			TDebug.Log("Connection checker coroutine ended, (connection to net: " + connected + ", timeout: " + (timeTaken > timeout) + ")");
		}
		else
			TDebug.Log("Connection checker called, but is already running. (ignoring)");
	}
}
