/*
 * Plays a scrolling credits sequence from a text asset of comma-separated lines, each naming a
 * kind (Company, Title, Person, Sprite or LineBreak) and a text or sprite name. Awake parses the
 * asset into creditLineList. StartCreditsRolling shows the group and fades the screen in, and the
 * fade's end callback clears fading and spawns the first entry. While the group is active and no
 * fade runs, Update scrolls the content upward, spawns the next line every 0.15 seconds of
 * unscaled time, and destroys entries that have passed the window's top. When every line is
 * spawned and gone, or a touch begins, it fades out, hides the group and posts a closed credits
 * event.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using Briteto;

public class Credits : MonoBehaviour 
{
	/// <summary>
	/// Values index creditObjectPrefabs, so that array must hold the Company, Title, Person and
	/// Sprite prefabs in this order.
	/// </summary>
	public enum CreditObjectPrefab
	{
		Company, 
		Title, 
		Person,
		Sprite,
		Count
	}

	public float creditsScrollSpeed = 100.0f;
	public GameObject creditsGroup;
	public GameObject scrollableWindow;
	public GameObject scrollableContent;

	public GameObject[] creditObjectPrefabs;

	public TextAsset credits;
	public tk2dBaseSprite screenFade;

	private string[] creditLines;
	private List<string[]> creditLineList;
	private int creditLineIndex;
	private float creditsScrollAmount;
	private float creditSpawnTime;
	/// <summary>
	/// Gap from the last spawned object down to where the next one goes; a LineBreak line only
	/// grows it.
	/// </summary>
	private float lastCreditOffsetY;

	/// <summary>
	/// Pairs a spawned entry with the distance below its position that must also pass the window
	/// top before it is destroyed.
	/// </summary>
	private struct CreditObject
	{
		public GameObject creditObject;
		public float sizeY;
	}
	
	/// <summary>
	/// Captured in Start; fades run between this and Color.clear, and it is restored when the
	/// credits close.
	/// </summary>
	private Color originalFadeColour;
	/// <summary>
	/// While true, UpdateCredits does nothing, so scrolling and spawning wait for each fade to end.
	/// </summary>
	private bool fading;
	private Vector3 creditObjectPosition;
	
	private List<CreditObject> creditObjectList;
	
	public static Credits Instance
	{
		get;
		private set;
	}
	
	void Start()
	{
		originalFadeColour = screenFade.color;
		
		if (creditsGroup)
		{
			creditsGroup.SetActive(false);
		}
	}
	
	void Update()
	{
		UpdateCredits();
	}
	
	void Awake()
	{
		Instance = this;
		
		// Splits on carriage returns only; with CRLF text the newline stays at each line's start,
		// but the CSV pattern never matches it, and blank lines yield no fields and are dropped
		// below.
		creditLines = credits.text.Split ("\r"[0]);
		creditLineList = new List<string[]>();
		
		// Load credits
		for (int i = 0; i < creditLines.Length; i++)
		{
			string[] csvLineElements = SplitCsvLine(creditLines[i]);
			
			if (csvLineElements.Length > 0)
			{
				creditLineList.Add(csvLineElements);
			}
		}
		
		
		
		creditObjectList = new List<CreditObject>();
	}

	/// <summary>
	/// Each match yields one field: an empty field before a comma, a quoted field without its outer
	/// quotes (doubled quotes inside stay doubled), or an unquoted run up to the next comma. With
	/// ExplicitCapture only the named group x captures, so it is Groups[1].
	/// </summary>
	private string[] SplitCsvLine(string line) 
	{
	return (from Match m in Regex.Matches(line, 
	 @"(((?<x>(?=[,]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)", 
	 RegexOptions.ExplicitCapture) 
	 select m.Groups[1].Value).ToArray(); 
	} 
	
	public void StartCreditsRolling()
	{
	    // Turn them on
		creditsGroup.SetActive(true);	
		// Keeps the content's x and z for every spawn; y is recomputed in AddCredit.
		creditObjectPosition = scrollableContent.transform.position;
		creditsScrollAmount = 0.0f;
		creditSpawnTime = 0.0f;
		creditLineIndex = 0;
		lastCreditOffsetY = 0.0f;
		
		// Starting from clear makes the fade run into the original colour over 0.2 seconds of
		// unscaled time.
		screenFade.color = Color.clear;
		
		EffectManager.FadeData fadeData = new EffectManager.FadeData();
		fadeData.colors = new Color[]{originalFadeColour};
		fadeData.duration = 0.2f;
		fadeData.fadeEndCallback = CreditsFadeInComplete;
		fadeData.playCount = 1;	
		fadeData.useUnscaledTime = true;
		fadeData.transitionType = EffectManager.FadeData.TransitionType.Smooth;
	
		EffectManager.Fade(this, screenFade, fadeData, 0.0f);
		
		fading = true;
	}
	
	/// <summary>
	/// Spawns the entry for the current line, or nothing past the end, and always advances
	/// creditLineIndex, so LineBreak and unrecognised kinds still consume a line. Every kind but
	/// LineBreak reads a second field.
	/// </summary>
	private void AddCredit()
	{
		DropShadowText creditText = null;
		tk2dTextMesh creditTextMesh = null;
		GameObject newCreditObject = null;
		
		if(creditLineIndex >= creditLineList.Count)
		{
			return;
		}
		
		string[] creditLineElements = creditLineList[creditLineIndex];

		if(creditObjectList.Count > 0)
		{
			// Uses the last entry's current, already scrolled position; e.g. a Title at y = 2 sets
			// the gap to 0.4, so a following Person goes at 1.6, or at 1.1 if a LineBreak came
			// between.
			creditObjectPosition.y = creditObjectList[creditObjectList.Count - 1].creditObject.transform.position.y - lastCreditOffsetY;				
		}
		else
		{
			// With no entry on screen, the first starts at minus the window's half height in world
			// y.
			Bounds bounds = scrollableWindow.GetComponent<Collider>().bounds;
			creditObjectPosition.y = -bounds.extents.y;
		}

		if(string.Compare(creditLineElements[0], "Company") == 0)
		{
			newCreditObject = Instantiate(creditObjectPrefabs[(int)CreditObjectPrefab.Company], creditObjectPosition, Quaternion.identity) as GameObject;

			if(newCreditObject)
			{
				creditText = newCreditObject.GetComponent<DropShadowText>();
				creditText.text = creditLineElements[1];
				newCreditObject.transform.parent = scrollableContent.transform;
				newCreditObject.SetActive(true);

				// Gaps of 0.5, 0.4 and 0.3 follow a Company, Title and Person line respectively.
				lastCreditOffsetY = 0.5f;
			}
		}
		else if(string.Compare(creditLineElements[0], "Title") == 0)
		{
			newCreditObject = Instantiate(creditObjectPrefabs[(int)CreditObjectPrefab.Title], creditObjectPosition, Quaternion.identity) as GameObject;
			
			if(newCreditObject)
			{
				creditText = newCreditObject.GetComponent<DropShadowText>();
				creditText.text = creditLineElements[1];
				newCreditObject.transform.parent = scrollableContent.transform;
				newCreditObject.SetActive(true);

				lastCreditOffsetY = 0.4f;
			}
		}
		else if(string.Compare(creditLineElements[0], "Person") == 0)
		{
			newCreditObject = Instantiate(creditObjectPrefabs[(int)CreditObjectPrefab.Person], creditObjectPosition, Quaternion.identity) as GameObject;
			
			if(newCreditObject)
			{
				creditTextMesh = newCreditObject.GetComponent<tk2dTextMesh>();
				creditTextMesh.text = creditLineElements[1];
				creditTextMesh.Commit();
				newCreditObject.transform.parent = scrollableContent.transform;
				newCreditObject.SetActive(true);

				lastCreditOffsetY = 0.3f;	
			}
		}
		else if(string.Compare(creditLineElements[0], "Sprite") == 0)
		{
			newCreditObject = Instantiate(creditObjectPrefabs[(int)CreditObjectPrefab.Sprite], creditObjectPosition, Quaternion.identity) as GameObject;
			
			if(newCreditObject)
			{
				tk2dSprite spriteCredit = newCreditObject.GetComponent<tk2dSprite>();
				spriteCredit.SetSprite(creditLineElements[1]);
				Vector3 spritePosition = newCreditObject.transform.position;
				// Half the sprite's bounds height; the object is moved down by it, and the same
				// value becomes both the gap to the next entry and its sizeY.
				float spriteOffsetY = spriteCredit.GetBounds().extents.y / 1.0f;
				newCreditObject.transform.parent = scrollableContent.transform;
				newCreditObject.transform.position = new Vector3(spritePosition.x, (spritePosition.y - spriteOffsetY), spritePosition.z); 
				newCreditObject.SetActive(true);

				lastCreditOffsetY = spriteOffsetY;	
			}
		}
		else if(string.Compare(creditLineElements[0], "LineBreak") == 0)
		{
			// Adds space after the previous entry without spawning anything.
			lastCreditOffsetY += 0.5f;
		}

		
		if(newCreditObject)
		{
			CreditObject creditObject = new CreditObject();
		
			creditObject.creditObject = newCreditObject;		
			creditObject.sizeY = lastCreditOffsetY;
			creditObjectList.Add(creditObject);
		}
		
		creditLineIndex++;
	}
	
	private void UpdateCredits()
	{
		if(creditsGroup.activeSelf && !fading)
		{
			// Unscaled time keeps the credits moving whatever Time.timeScale is.
			float deltaTime = Time.unscaledDeltaTime;
			bool creditRollingFinished = false;
			
			creditsScrollAmount += (creditsScrollSpeed * deltaTime);
			
			Vector3 translation = scrollableContent.transform.position;
			
			float scrollAmount = creditsScrollSpeed * deltaTime;
			
			translation.y += scrollAmount;
			
		 	scrollableContent.transform.Translate(0, scrollAmount, 0);

	     	creditsScrollAmount -= scrollAmount;
			
			// Add next credit
			creditSpawnTime += deltaTime;
			
			// At most one line spawns per frame; subtracting rather than zeroing carries leftover
			// time into the next frame.
			if(creditSpawnTime >= 0.15f)
			{
				creditSpawnTime -= 0.15f;
				AddCredit();
			}
			
			// Check the clipping box
			Bounds bounds = scrollableWindow.GetComponent<Collider>().bounds;
			
			CreditObject creditObject;
			int creditObjectCount = creditObjectList.Count;
			// Top of the window: its transform's y plus the collider's half height.
			float boundaryY = (scrollableWindow.transform.position.y) + bounds.extents.y;
			
			for (int i = 0; i < creditObjectCount; i++) 
			{			
				creditObject = creditObjectList[i];
				
				float creditObjectY = creditObject.creditObject.transform.position.y - creditObject.sizeY;
				
				// An entry goes once the point sizeY below it has reached the top.
				if (creditObjectY >= boundaryY) 
				{
					creditObjectList.RemoveAt(i);
					DestroyObject(creditObject.creditObject);
					creditObjectCount--;
					// Stepping back keeps the element that shifted into slot i from being skipped.
					i--;
				}
				else
				{
					creditObjectList[i] = creditObject;
				}
			}
			
			
			// Check for end of scrolling
			if (creditLineIndex >= creditLineList.Count && (creditObjectCount == 0))
			{
				// Ends on its own only once every line is consumed and every spawned entry has
				// scrolled off.
				creditRollingFinished = true;
			}			
			
			if (Input.touchCount > 0)
			{
				Touch touch = Input.touches[0];
				
				
				// Any touch that begins during the roll skips to the end.
				if (touch.phase == TouchPhase.Began)
				{
					creditRollingFinished = true;
				}
			}
			
			if (creditRollingFinished)
			{
				// Remove all remaining credits
				creditObjectCount = creditObjectList.Count;
				for (int i = 0; i < creditObjectCount; i++) 
				{			
					creditObject = creditObjectList[i];
					
					DestroyObject(creditObject.creditObject);
				}
				
				creditObjectList.Clear();
				creditObjectList.TrimExcess();

				EffectManager.FadeData fadeData = new EffectManager.FadeData();
				fadeData.colors = new Color[]{Color.clear};
				fadeData.duration = 0.2f;
				fadeData.fadeEndCallback = CreditsFadeOutComplete;
				fadeData.playCount = 1;	
				fadeData.useUnscaledTime = true;
				fadeData.transitionType = EffectManager.FadeData.TransitionType.Smooth;
			
				EffectManager.Fade(this, screenFade, fadeData, 0.0f);
				// Stops further updates, so the finish runs once.
				fading = true;		
			}
		}
	}
	
	/// <summary>
	/// Fade-in end callback: resumes updates and spawns the first line at once rather than after
	/// 0.15 seconds.
	/// </summary>
	void CreditsFadeInComplete(GameObject spriteObject) 
	{
		fading = false;
		
		AddCredit();
	}	
	
	/// <summary>
	/// Restoring the captured colour lets a later StartCreditsRolling fade in to it again.
	/// </summary>
	void CreditsFadeOutComplete(GameObject spriteObject) 
	{
		fading = false;
		screenFade.color = originalFadeColour;
		creditsGroup.SetActive(false);
		EventManager.Instance.AddEvent(new EventCredits(uiEventAction.Closed));
	}
}
