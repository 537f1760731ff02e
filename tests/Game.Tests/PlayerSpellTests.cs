using System.Linq;
using Briteto;
using UnityEngine;
using Xunit;

// The player's spells in the war: the spell equipped on the prebattle screen is offered
// on a war button, aimed with the pointer and cast by the player's hero.
public class PlayerSpellTests : SceneTest
{
	public PlayerSpellTests() : base(false)
	{
		// Nodes 0 and 1 beaten: node 2, whose third objective is to use the fire ball, is open.
		PlayerPrefs.SetString("maps0", "1112");
		PlayerPrefs.SetString("maps1", "1112");
		// The Archer hero won (its own spell is the gale force winds).
		PlayerPrefs.SetString("class_1", "1,1,0");
		PlayerPrefs.SetInt("-2selectedHero", (int)UnitClass.Swordman);
		PlayerPrefs.SetString("tutData", new string('1', 68));	// the tutorials seen
		UnityEngine.Random.InitState(1);
		Scene.Build(null);
		Assert.True(RunUntil(() => User.Instance.Loggedin), "no offline load");
		Engine.RunSeconds(1);
	}

	// The screen point over a world point, through the battle's camera.
	static Vector2 OnScreen(Vector3 world)
	{
		Vector3 cam = Camera.main.transform.position;
		float perUnit = Screen.height / (2f * Camera.main.orthographicSize);
		return new Vector2(Screen.width / 2f + (world.x - cam.x) * perUnit, Screen.height / 2f + (world.y - cam.y) * perUnit);
	}

	// Node 2 started with the Archer hero; on the prebattle, `equip` may pick its spell.
	static void StartWithTheArcher(System.Action equip)
	{
		Program.Click("ScreenMap/Nodes/Node_2");
		Program.Click("uiBattleInspect/Content/Heroes/Hero_Archer");
		Program.Click("uiBattleInspect/Content/Button_Start");
		Engine.RunSeconds(1);
		equip();
		Program.Click("ScreenPrebattle/Button_Battle");
		Engine.RunSeconds(5);
		for (int i = 0; i < 4; i++)
			EventManager.Instance.AddEvent(new EventGemCombo(GemType.Red, 4, 0, true, false, false, 1));
		Assert.True(RunUntil(() => ArmyManager.Instance.InWar, 60f), "no war");
		Engine.RunSeconds(2);
	}

	[Fact]
	public void AnOwnedHerosFirstSpellIsUnlockedOnAnOfflineStart()
	{
		Assert.True(User.Instance.IsSpellUnlocked(User.Instance.GetSpell(0, UnitClass.Archer)));
	}

	[Fact]
	public void TheFireEquippedOnThePrebattleIsCastFromItsWarButtonAndWaitsItsCooldown()
	{
		// The Archer hero (whose own spell is the gale force winds) is given Fire on the prebattle.
		StartWithTheArcher(() => {
			Program.Click("ScreenPrebattle/HeroSelect/Button_PrebattleHero(Clone)");
			Program.Click("ScreenPrebattle/Spells/Spell_0");
			// The spell list's first entry is Fire.
			Program.Click("tk2dUICamera/Anchor_MiddleCenter/Popup_SpellEquipMenu(Clone)/ScrollArea/Content/UI_LibraryButton(Clone)");
			Program.Click("tk2dUICamera/Anchor_MiddleCenter/Popup_SpellEquipMenu(Clone)/Button_Accept");
			Assert.Equal(Spell.Fire, User.Instance.GetSpell(0, UnitClass.Archer));
		});
		ArmyManager army = ArmyManager.Instance;
		// The player's hero shows the friendly bar.
		Assert.Equal("Bar_ProgressionUnit", army.m_playerHeroes.Single().m_healthBar.m_barValue.GetComponent<tk2dBaseSprite>().CurrentSprite.name);

		// Fire's button, dragged onto the enemy leader: the hero casts it there.
		Unit leader = army.m_enemyArmy.First();
		Vector2 at = OnScreen(leader.transform.position);
		Program.Click("SkillManager/Spells/Spell_0");
		Program.Drag(at.x, at.y - 100, at.x, at.y);
		Engine.RunSeconds(2);
		// The skill's Damage effect (15, the scene's Spell_Fire).
		Assert.Equal(new[] { 15f }, leader.m_damageHistory.Where(d => d.m_type == DamageSource.Spell).Select(d => d.m_damage));
		Objective useFire = BattleManager.Instance.GetBattle(2).m_objectives[2];
		Assert.Equal(1, useFire.m_value);

		// Within the 5 s cooldown a second tap and drag cast nothing.
		Program.Click("SkillManager/Spells/Spell_0");
		Program.Drag(at.x, at.y - 100, at.x, at.y);
		Engine.RunSeconds(2);
		Assert.Equal(1, useFire.m_value);
	}

	[Fact]
	public void AFireReleasedWhileThePlayersHeroIsHitIsStillCast()
	{
		StartWithTheArcher(() => User.Instance.EquipSpellToHero(0, Spell.Fire, UnitClass.Archer));
		Hero hero = ArmyManager.Instance.m_playerHeroes.Single();
		Unit leader = ArmyManager.Instance.m_enemyArmy.First();
		Vector2 at = OnScreen(leader.transform.position);
		Program.Click("SkillManager/Spells/Spell_0");
		Program.Drag(at.x, at.y - 100, at.x, at.y);
		// A blow every 0.1 s for 2 s, each asking for the hero's hit reaction.
		for (int i = 0; i < 20; i++)
		{
			hero.Damage(new Damage(1f, 100f, DamageSource.Blunt));
			Engine.RunSeconds(0.1f);
		}
		Assert.Contains(15f, leader.m_damageHistory.Where(d => d.m_type == DamageSource.Spell).Select(d => d.m_damage));
	}

	[Fact]
	public void AChainLightningThatDoesNotFollowThePointerIsPutDownWhereItIsReleased()
	{
		StartWithTheArcher(() => {
			User.Instance.UnlockSpell(Spell.ChainLightning);
			User.Instance.EquipSpellToHero(0, Spell.ChainLightning, UnitClass.Archer);
		});
		Unit leader = ArmyManager.Instance.m_enemyArmy.First();
		Vector2 at = OnScreen(leader.transform.position);
		Program.Click("SkillManager/Spells/Spell_0");
		Program.Drag(at.x, at.y - 100, at.x, at.y);
		Engine.RunSeconds(4);
		// The zap of the scene's Spell_ChainLightning (10) reaches the leader, the closest enemy.
		Assert.Equal(new[] { 10f }, leader.m_damageHistory.Where(d => d.m_type == DamageSource.Spell).Select(d => d.m_damage));
	}
}
