using System;
using System.Collections.Generic;
using System.IO;
using Briteto;
using UnityEngine;
using Xunit;

// Screens, popups and controls through the player's scene: the map's pan and zoom (PanZoom), the
// credits roll, the prebattle's hero tabs and fragment list, and a button's set-up.
public class ScreenControlFaultTests : SceneTest
{
	string m_resources;

	public ScreenControlFaultTests() : base(false) { }

	public override void Dispose()
	{
		base.Dispose();
		if (m_resources != null)
			Directory.Delete(m_resources, true);
	}

	// The player's profile is whatever the prefs hold (the offline load); then the first scene.
	static void Start(params (string key, object value)[] prefs)
	{
		foreach ((string key, object value) in prefs)
		{
			if (value is int i)
				PlayerPrefs.SetInt(key, i);
			else
				PlayerPrefs.SetString(key, (string)value);
		}
		UnityEngine.Random.InitState(1);
		Scene.Build(null);
		Assert.True(RunUntil(() => User.Instance.Loggedin), "no offline load");
		Engine.RunSeconds(1);
	}

	static Transform MapCamera()
	{
		return GameObject.Find("tk2dMapCamera").transform;
	}

	[Fact]
	public void TheMapDoesNotPanBehindTheOpenShop()
	{
		Start();
		Transform map = MapCamera();
		float x = map.position.x;

		// The shop opened (as the popups and the HUD open it): a drag on the map, frames after the
		// opening, leaves the map camera where it is.
		EventManager.Instance.AddEvent(new EventCashShop(ScreenShop.ShopType.Medallions, uiEventAction.Opened).AsEvent);
		Engine.RunFrames(2);
		Program.Drag(900, 360, 780, 360);
		Engine.RunSeconds(2);
		Assert.Equal(x, map.position.x, 3);

		// Closed again, the same drag pans the map.
		Program.Click("ScreenShop/Content/Button_Close");
		Program.Drag(900, 360, 780, 360);
		Engine.RunSeconds(2);
		Assert.Equal(x + 4.141f, map.position.x, 2);
	}

	[Fact]
	public void AnInstantMapMoveCallsItsEndCallback()
	{
		Start();
		// A move with no transition and no lock time is a jump; its end callback still runs.
		bool ended = false;
		EventMapMove move = new EventMapMove();
		move.m_position = new Vector2(2f, 1f);
		move.m_moveEndCallback = () => ended = true;
		EventManager.Instance.AddEvent(move.AsEvent);
		Engine.RunSeconds(0.5f);
		Assert.Equal(2f, MapCamera().position.x, 3);
		Assert.True(ended);
	}

	[Fact]
	public void MapInputLockedFromTheFirstFrameKeepsTheZoom()
	{
		Scene.Build(null);
		PanZoom panZoom = UnityEngine.Object.FindObjectsOfType<PanZoom>()[0];
		panZoom.InputLocks = 1;
		Engine.RunSeconds(1);
		Assert.Equal(1f, MapCamera().localScale.x, 3);
	}

	[Fact]
	public void CreditsRollTheLastLineOfTheirText()
	{
		// The bundled sheets, with a credits text whose last line is a person.
		m_resources = Path.Combine(Path.GetTempPath(), "game-tests-res-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(m_resources);
		foreach (string file in Directory.GetFiles(Engine.ResourcesPath))
			File.Copy(file, Path.Combine(m_resources, Path.GetFileName(file)));
		File.WriteAllText(Path.Combine(m_resources, "Credits.txt"), "Title,Audio\r\nPerson,G. Composer\r\n");
		Engine.ResourcesPath = m_resources;
		Start();

		Credits credits = Credits.Instance;
		credits.StartCreditsRolling();
		List<string> shown = new List<string>();
		for (int frame = 0; frame < 900 && credits.creditsGroup.activeSelf; frame++)
		{
			Engine.Step();
			foreach (Transform entry in credits.scrollableContent.transform)
			{
				string label = entry.GetComponent<DropShadowText>() ? entry.GetComponent<DropShadowText>().text : entry.GetComponent<tk2dTextMesh>().text;
				if (!shown.Contains(label))
					shown.Add(label);
			}
		}
		Assert.Equal(new[] { "Audio", "G. Composer" }, shown);
		Assert.False(credits.creditsGroup.activeSelf);
	}

	[Fact]
	public void AnotherHeroPickedOnThePrebattleGivesTheModelBackAtItsPoolScale()
	{
		// At the unlocked gate the Archer hero comes as an ally: two hero tabs.
		Start(("maps0", "1112"), ("maps11", "0001"), ("gateUnlocked_11", 1), ("class_1", "1,1,0"),
			("-2selectedHero", (int)UnitClass.Swordman));
		Accept(11);
		ScreenPrebattle prebattle = ScreenPrebattle.Instance;
		uiPrebattleHeroSelectButton[] tabs = prebattle.m_heroSelectAnchor.GetComponentsInChildren<uiPrebattleHeroSelectButton>();
		Assert.Equal(UnitClass.Archer, tabs[1].HeroClass);
		GameObject swordman = prebattle.m_playerHero;
		Assert.Equal(3f, swordman.transform.localScale.x);

		// The Archer's tab: the Swordman's model goes back to the pool as it came out of it.
		Assert.True(tabs[1].GetComponent<tk2dUIItem>().Click());
		Engine.RunFrames(2);
		Assert.NotSame(swordman, prebattle.m_playerHero);
		Assert.Equal(Vector3.one, swordman.transform.localScale);
	}

	static uiPopupFragmentEquip FragmentPopup()
	{
		return GameManager.Instance.Anchor(tk2dBaseSprite.Anchor.MiddleCenter).GetComponentInChildren<uiPopupFragmentEquip>();
	}

	[Fact]
	public void TheFragmentListPlacesOnlyShownFragmentsInItsRows()
	{
		Start();
		// A fragment sheet listing the rainbow and black fragments (shown for every hero) first, the
		// class fragments after them.
		Array.Reverse(FragmentManager.Instance.combatFragments);
		Accept(0);

		// The Swordman's list: four in the first row, his two red ones in the second (rows 2.8 apart
		// from y -1.55), whatever other classes' fragments come between.
		Program.Click("ScreenPrebattle/Fragment_0");
		List<int> rows = new List<int>();
		foreach (uiLibraryButton button in FragmentPopup().m_contentParent.GetComponentsInChildren<uiLibraryButton>())
			rows.Add(Mathf.RoundToInt((-1.55f - button.transform.localPosition.y) / 2.8f));
		Assert.Equal(new[] { 0, 0, 0, 0, 1, 1 }, rows);
	}

	[Fact]
	public void BackOnTheFragmentListGivesItsButtonsBackToThePool()
	{
		Start();
		Accept(0);
		// The list opened and closed with the phone's back button, again and again: each opening
		// shows the Swordman's six fragments.
		for (int i = 0; i < 5; i++)
		{
			Program.Click("ScreenPrebattle/Fragment_0");
			Assert.Equal(6, FragmentPopup().m_contentParent.GetComponentsInChildren<uiLibraryButton>().Length);
			Program.Run("key Escape");
			Assert.Null(FragmentPopup());
		}
	}

	[Fact]
	public void AButtonOnASpriteNeitherPlainNorSlicedSetsItselfUp()
	{
		Start();
		// A button whose inspector sprite is another kind of tk2d sprite (tiled or clipped), with its
		// label below it.
		GameObject go = new GameObject("Button");
		go.SetActive(false);
		go.AddComponent<BoxCollider>();
		go.AddComponent<tk2dUIItem>();
		tk2dBaseSprite sprite = go.AddComponent<tk2dBaseSprite>();
		GameObject label = new GameObject("Label");
		label.transform.parent = go.transform;
		tk2dTextMesh text = label.AddComponent<tk2dTextMesh>();
		uiButton button = go.AddComponent<uiButton>();
		button.m_baseSprite = sprite;

		go.SetActive(true);
		Engine.RunFrames(1);
		Assert.Same(text, button.m_btnText);
	}
}
