/*
 * Drives the unit inspect screen from the map: the locked class refuses, the Swordman is upgraded
 * with gold, and the new level is saved to PlayerPrefs. A battle is then started and a Swordman
 * gem combo is injected, to check that the spawned unit has the upgraded level's stats.
 */
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;

// The unit inspect screen: opened from the map, a class picked, upgraded for gold.
public class UnitInspectTests : SceneTest
{
	const string Screen = "UnitInspect/Content/";

	public UnitInspectTests() : base(false) { }

	/// <summary>
	/// Returns the tk2dUIItem itself, so the test can assert on the bool that Click returns when a
	/// button refuses.
	/// </summary>
	static tk2dUIItem Item(string path)
	{
		return GameObject.Find(Screen + path).GetComponent<tk2dUIItem>();
	}

	[Fact]
	public void TheSwordmanUpgradedForGoldOnTheMapFightsTheNextBattleAtItsNewLevel()
	{
		PlayerPrefs.SetInt("gold", 205);	// what winning battle 0 leaves a new player
		UnityEngine.Random.InitState(1);
		Scene.Build(null);
		Assert.True(RunUntil(() => User.Instance.Loggedin), "no offline load");
		Engine.RunSeconds(1);
		User user = User.Instance;
		// Stats are read for levels 1, 2 and the maximum, so the bar texts can be compared with
		// the values the game computes.
		Stats level1 = UnitManager.GetStats(UnitClass.Swordman, 1, 3);
		Stats level2 = UnitManager.GetStats(UnitClass.Swordman, 2, 3);
		Stats max = UnitManager.GetStats(UnitClass.Swordman, UnitManager.Instance.MaxLevel, 3);

		Program.Click("ScreenMap/Button_Units");
		Assert.False(Item("Classes/Class_Archer").Click());	// locked
		Program.Click(Screen + "Classes/Class_Swordman");
		uiUnitAttributeBar attack = GameObject.Find(Screen + "Details/Bar_Attack").GetComponent<uiUnitAttributeBar>();
		// The attack bar reads "current/max": level 1's attack over the maximum level's attack.
		Assert.Equal(level1.m_attack + "/" + max.m_attack, attack.m_dropShadowText.text);
		Assert.Equal(level2.m_attack, attack.m_nextValueBar.CurrentValue);
		Assert.Equal("200", GameObject.Find(Screen + "Details/Button_Upgrade/Label").GetComponent<tk2dTextMesh>().text);	// UnitLevels.csv, row 1

		Program.Click(Screen + "Details/Button_Upgrade");
		// 205 gold less the 200 upgrade cost leaves 5.
		Assert.Equal(5, user.m_gold);
		Assert.Equal(2, user.ClassToLevel(UnitClass.Swordman));
		Assert.Equal(level2.m_attack + "/" + max.m_attack, attack.m_dropShadowText.text);
		Assert.Equal(5, PlayerPrefs.GetInt("gold"));
		// The saved class_0 string starts with the new level, 2.
		Assert.StartsWith("2,", PlayerPrefs.GetString("class_0"));

		// The next level costs 300: too little gold, the button refuses.
		Assert.False(Item("Details/Button_Upgrade").Click());
		Assert.Equal(5, user.m_gold);
		// Escape closes the screen and removes its Content object.
		Program.Run("key Escape");
		Assert.Null(GameObject.Find("UnitInspect/Content"));

		Accept(0);
		Program.Click("ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(5);
		// The gem types are scanned in enum order for the first one that GemManager maps to the
		// Swordman.
		GemType red = Enumerable.Range(0, (int)GemType.Count).Select(g => (GemType)g).First(g => GemManager.Instance.GemToClass(g) == UnitClass.Swordman);
		// A player's three-gem combo is put straight into the event queue in place of a swipe,
		// which spawns a Swordman.
		EventManager.Instance.AddEvent(new EventGemCombo(red, 3, 0, true, false, false, 1).AsEvent);
		Engine.RunSeconds(1);
		// Heroes are skipped, so this is the unit spawned by the combo.
		Unit swordman = ArmyManager.Instance.m_army.First(u => !u.IsHero && u.m_stats.m_class == UnitClass.Swordman);
		Assert.Equal(2, swordman.m_stats.m_level);
		Assert.Equal(level2.m_attack, swordman.m_stats.m_attack);
	}
}
