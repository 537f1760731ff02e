using System.Collections.Generic;
using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;

// Faults of the units, their stats and the helpers they rest on, each through the code that went wrong.
public class UnitObjectiveFaultTests : SceneTest
{
	// The profile loads once the offline sheet downloads have failed and the bundled sheets are read.
	static void LoadProfile()
	{
		Engine.RunSeconds(3);
		Assert.True(User.Instance.Loggedin);
	}

	[Fact]
	public void SummonedSkeletonsStayInTheArmyWhenItIsSortedForTheFaceOff()
	{
		LoadProfile();
		ScreenMap.Instance.GetNode(0).m_battle.m_rounds[0].m_roundTime = 5;
		Accept(0);
		Program.Click("ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(1);
		ArmyManager army = ArmyManager.Instance;
		// Raised while the armies build, as the Resurrect spell raises them.
		EventManager.Instance.AddEvent(new EventSpawnSkelly(true, new Vector3(-6f, -1f, 0f)));
		Engine.RunFrames(2);
		Unit skeleton = army.m_army.Single(u => u.Class == UnitClass.HeroUnitClassCount);
		Assert.True(RunUntil(() => army.m_army.OfType<Hero>().Any(), 60f), "no face-off");
		Assert.Contains(skeleton, army.m_army);
	}

	[Fact]
	public void AChildMapKeepsTheFirstOfTwoSameNamedObjects()
	{
		Transform root = new GameObject("Panel").transform;
		GameObject first = new GameObject("Bar"), second = new GameObject("Bar");
		first.transform.parent = root;
		second.transform.parent = root;
		new GameObject("Fill").transform.parent = second.transform;
		Dictionary<string, GameObject> map = root.ChildMap();
		Assert.Same(first, map["Bar"]);
		Assert.True(map.ContainsKey("Fill"));
	}

	// Attack speed grows at every fifth level (UnitStats.csv: -0.01 a step), as movement speed grows
	// at every second: the levels between keep the last step's value.
	[Fact]
	public void AttackSpeedGrowsOnlyAtEveryFifthLevel()
	{
		LoadProfile();
		float[] speed = new[] { 4, 5, 6, 9, 10, 11 }.Select(l => UnitManager.GetStats(UnitClass.Swordman, l, 3).m_attackSpeed.value).ToArray();
		Assert.Equal(new[] { 1f, 0.96f, 0.96f, 0.96f, 0.91f, 0.91f }, speed.Select(s => (float)System.Math.Round(s, 3)));
	}

	// A unit's attachments go back to the pool when it is put away; put away again after its reuse,
	// it takes none of them back from their next holder.
	[Fact]
	public void AnAttachmentGoesBackToThePoolOnceWithItsUnit()
	{
		LoadProfile();
		ArmyManager.Instance.SpawnUnit(true, UnitClass.Swordman, 3, false, 1);
		Unit unit = ArmyManager.Instance.m_army.Last();
		Engine.RunSeconds(1);
		PoolManager pool = PoolManager.Instance;
		GameObject daze = pool.Get("Effect_Daze");
		unit.AddAttachment(daze);
		unit.gameObject.SetActive(false);
		Assert.False(daze.activeSelf);
		unit.gameObject.SetActive(true);

		List<GameObject> taken = new List<GameObject>();
		for (GameObject g = pool.Get("Effect_Daze"); g != null; g = pool.Get("Effect_Daze"))
			taken.Add(g);
		Assert.Contains(daze, taken);
		unit.gameObject.SetActive(false);
		Assert.True(daze.activeSelf);
	}
}
