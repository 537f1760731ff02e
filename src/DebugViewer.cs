/*
 * An on-screen log browser that exists only in debug builds; non-debug builds destroy the object
 * in Awake. It subscribes to Unity's threaded log callback, stores each message and stack trace as
 * one entry, and in OnGUI shows one entry at a time with paging and clearing buttons. Hooks are
 * re-registered every fifth frame, removing before adding so the handler is never attached twice.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

public class DebugViewer : MonoBehaviour {

	//Debug Variables
	private List<string> m_debugLog = new List<string>();
	private bool m_showDebug;
	
	//Log Variables
	
	private int m_debugView = 0;

	private Settings m_settings;

	void Awake(){
		if (!Debug.isDebugBuild) {
			GameObject.Destroy(gameObject);
			return;
		}
		AssignHooks ();
	}

	// Use this for initialization
	void Start () {
		m_settings = Settings.Instance;
	}
	
	// Update is called once per frame
	void Update () {
		if (Time.frameCount % 5 == 0)
			AssignHooks ();
	}

	void OnEnable(){
	}

	void OnDisable(){
	}

	private void AssignHooks(){
		Application.logMessageReceivedThreaded -= HandleLog;
		Application.logMessageReceivedThreaded += HandleLog;
	}
	private void HandleLog (string logString, string stackTrace, LogType type)
	{
		// If both parts are empty, the entry is an empty string that is still added and counted.
		string debugText = string.Empty;
		if (logString != null && logString != string.Empty)
			debugText += "Log:\n" + logString;
		if (stackTrace != null && stackTrace != string.Empty)
			debugText += "\n\nTrace:\n" + stackTrace;
		lock (m_debugLog)
			m_debugLog.Add(debugText);
	}

	void OnGUI(){
		
		// Screenshot mode hides both the toggle button and the panel.
		if (m_settings.m_screenshotMode)
			return;
		
		if (!m_showDebug) {
			if(GUI.Button(new Rect(0, Screen.height - 50, 200, 50), "Show")){
				m_showDebug = true;
			}
		} else {
			
			if(GUI.Button(new Rect(0, Screen.height - 50, 200, 50), "Hide")){
				m_showDebug = false;
			}
			
			// The panel is centred and covers 70% of the screen width and 50% of its height; the
			// buttons sit in a row below it.
			Rect frame = new Rect(Screen.width/2 - (Screen.width * 0.35f), Screen.height/2 - (Screen.height * 0.25f), Screen.width * 0.7f, Screen.height * 0.5f);
			float buttonSide = 100;
			GUI.Box(frame, GUIContent.none);
			
			// m_debugView must stay within 0 to Count-1. Each button below wraps it back into
			// range. The list is locked against HandleLog, which other threads call.
			lock (m_debugLog)
			if (m_debugLog.Count > 0 && m_debugLog[m_debugView] != null){
				
				GUI.Label(new Rect(frame.x + frame.width - 50, frame.y + 5, 50, 30), (m_debugView + 1) + "/" + m_debugLog.Count);
				GUI.Label(new Rect(frame.x + 5, frame.y + 30, frame.width - 10, frame.height - 35), m_debugLog[m_debugView]);
				
				if(GUI.Button(new Rect(Screen.width/2 - buttonSide, frame.y + frame.height, buttonSide, buttonSide), "Clear")){
					// Removing the last entry moves the view back to the first; otherwise the next
					// entry slides into the current index.
					m_debugLog.RemoveAt(m_debugView);
					if (m_debugView >= m_debugLog.Count)
						m_debugView = 0;
				}
				if(GUI.Button(new Rect(Screen.width/2 + (buttonSide/2), frame.y + frame.height, buttonSide, buttonSide), "Clear All")){
					m_debugLog.Clear();
					m_debugView = 0;
				}
				if(GUI.Button(new Rect(frame.x, frame.y + frame.height, buttonSide, buttonSide), "<")){
					m_debugView--;
					// Example: with three entries, pressing < at index 0 goes to index 2.
					if (m_debugView < 0)
						m_debugView = m_debugLog.Count -1;
				}
				if(GUI.Button(new Rect(frame.x + frame.width - buttonSide, frame.y + frame.height, buttonSide, buttonSide), ">")){
					m_debugView++;
					if (m_debugView >= m_debugLog.Count)
						m_debugView = 0;
				}
			}
		}
	}
}
