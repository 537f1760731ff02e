/*
 * Any key pressed while the "test" scene is loaded opens the scene named in scenetoload; on other
 * frames, releasing Escape reloads "test" and forces a garbage collection.
 */
using UnityEngine.SocialPlatforms;

using UnityEngine;
using System;

using Briteto;
using Briteto.Story;
using Briteto.UI;

public class sceneLoader:MonoBehaviour
{
	public String scenetoload = System.String.Empty;
	//MUST BE ATTACHED TO AN OBJECT AND THEN WHEN THE SCENE IS CHANGED THE OBJECT MUST BE REATTACHED

	//load a scene then press any key
	void Start()//--------------------------------------------------------------------------------
	{
		// Keeps this object alive across scene loads, so the same component polls keys in every
		// scene.
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
	}

	void Update()//--------------------------------------------------------------------------------
	{
		if(Application.loadedLevelName == "test" && Input.anyKeyDown)
		{
			Application.LoadLevel(scenetoload);
		}
		else if(Input.GetKeyUp(KeyCode.Escape))
		{
			Application.LoadLevel("test");
			System.GC.Collect();
		}
	}
}
