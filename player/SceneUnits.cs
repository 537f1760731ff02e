/*
 * Builds the battle's pooled prefabs: unit, hero and boss roots, and one body model for each unit
 * and hero class. It also builds the skeleton and boss models, corpses, hit and spawn effects, the
 * arrow projectile and the spells. Model is the shared builder for every animated body: it adds
 * the Skeleton, collider and pivots, the common clips and transitions, and then hero or boss
 * extras chosen by its flags. Classes, UnitTypes and HeroTypes are parallel arrays.
 * BuildUnitPrefabs finishes by calling BuildSpells, which makes every spell prefab through
 * MakeSpell.
 */
using System;
using UnityEngine;
using Briteto;

// The war's pooled prefabs: unit roots, models with their animator clips, corpses,
// projectiles, effects and spells.
public static partial class Scene
{
	/// <summary>
	/// Index i pairs a class name with its unit and hero instance types. Index 4, for example,
	/// pairs Lancer with Unit_Cyan and Hero_Cyan. The three arrays must keep the same length and
	/// order.
	/// </summary>
	static readonly string[] Classes = { "Swordman", "Archer", "Infantry", "Heavy", "Lancer", "Thrower" };
	static readonly InstanceType[] UnitTypes = { InstanceType.Unit_Red, InstanceType.Unit_Green, InstanceType.Unit_Blue, InstanceType.Unit_Purple, InstanceType.Unit_Cyan, InstanceType.Unit_Yellow };
	static readonly InstanceType[] HeroTypes = { InstanceType.Hero_Red, InstanceType.Hero_Green, InstanceType.Hero_Blue, InstanceType.Hero_Purple, InstanceType.Hero_Cyan, InstanceType.Hero_Yellow };
	static readonly string[] Bosses = { "HammerHead", "HighShaman", "SiegeTower", "SpikyBeast", "Warlord" };

	static void BuildUnitPrefabs()
	{
		// Unit roots.
		UnitRoot<Unit>( "Unit", 60 );
		Hero hero = UnitRoot<Hero>( "Hero", 4 );
		// The hero gets a ValueBar health bar, while the boss gets a BossHealthBar. Both are built
		// by Bar with the same fill speed.
		hero.m_healthBar = Bar<ValueBar>( hero.transform, "HealthBar" );
		Boss boss = UnitRoot<Boss>( "Boss", 1 );
		boss.m_healthBar = Bar<BossHealthBar>( boss.transform, "BossHealthBar" );

		// Models.
		for( int i = 0; i < Classes.Length; i++ )
		{
			string c = Classes[i];
			// Archer and Thrower put a Shoot event into their attack clip, and the other classes
			// put an Attack event. Both events sit at 0.25 seconds.
			bool ranged = c == "Archer" || c == "Thrower";
			// Each unit model gets the skull flag (a SpawnSkull event on death) and 20 pooled
			// copies. Each hero model gets the hero flag (the Cast clip) and 2 copies.
			Model( "Unit_" + c, UnitTypes[i], 20, ranged ? "Shoot@0.25" : "Attack@0.25", true, false, false, c );
			Model( "Hero_" + c, HeroTypes[i], 2, ranged ? "Shoot@0.25" : "Attack@0.25", false, true, false, c );
		}
		Model( "Unit_Skeleton", InstanceType.Unit_Skelly, 12, "Attack@0.25", false, false, false, "Skeleton" );
		foreach( string b in Bosses )
		{
			// Bosses use InstanceType.None. HighShaman gets its own attack event at 0.3 seconds
			// instead of Attack at 0.25.
			Model( "Boss_" + b, InstanceType.None, 1, b == "HighShaman" ? "BossHighShamanAttack@0.3" : "Attack@0.25", false, false, true, b );
		}

		// Corpses.
		GameObject corpse = Prefab( "Corpse" );
		corpse.AddComponent<Effectable>();
		corpse.AddComponent<OnClick>();
		// A 0.6 by 0.4 2D collider gives the corpse its click area.
		corpse.AddComponent<BoxCollider2D>().size = new Vector2( 0.6f, 0.4f );
		Animator ca = Anim( corpse );
		Clip( ca, "Appear", 0.3f, false );
		Clip( ca, "Idle", 1f, true );
		Clip( ca, "Collect", 0.6f, false, "Collected@0.6" );
		ca.AddTransition( "Appear", "Idle" );
		Corpse cp = corpse.AddComponent<Corpse>();
		cp.m_skull = Child<SpriteRenderer>( corpse.transform, "Skull" );
		cp.m_skullExtra = Child<SpriteRenderer>( corpse.transform, "SkullExtra" );
		// The gold label is assigned with SetField by the name goldLabel rather than through a
		// field access.
		SetField( cp, "goldLabel", Text( corpse.transform, "GoldLabel" ) );
		cp.SkullHuman = new Sprite { name = "SkullHuman" };
		cp.SkullTroll = new Sprite { name = "SkullTroll" };
		Pooled( corpse, InstanceType.Corpse, 40 );

		// Spawn and hit effects.
		foreach( string n in new[] { "Effect_SpawnGood", "Effect_SpawnBad" } )
		{
			GameObject e = Prefab( n );
			e.AddComponent<AnimationManager>();
			// Each spawn effect's 0.6-second clip sends Spawn halfway through and Return at its
			// end.
			Clip( Anim( e ), "Spawn", 0.6f, false, "Spawn@0.3", "Return@0.6" );
			Pooled( e, InstanceType.None, 20 );
		}
		foreach( string n in new[] { "Effect_Hit_Blunt_01", "Effect_Hit_Slash_01", "Effect_Hit_Thrust_01" } )
		{
			GameObject e = Prefab( n );
			// PlayAnimation's state name must match the clip name "Play" made on the next line.
			e.AddComponent<PlayAnimation>().m_stateName = "Play";
			Clip( Anim( e ), "Play", 0.3f, false, "Return@0.3" );
			Pooled( e, InstanceType.None, 20 );
		}
		GameObject attr = Prefab( "Effect_AttributeGained" );
		attr.AddComponent<uiAttributeDisplay>().m_icon = Sprite( attr.transform, "Icon" );
		Clip( Anim( attr ), "Show", 1f, false, "Return@1.0" );
		Pooled( attr, InstanceType.None, 10 );

		GameObject chat = Prefab( "ChatBubble" );
		ChatBubble cb = chat.AddComponent<ChatBubble>();
		cb.m_text = Text( chat.transform, "Text" );
		cb.m_showTime = 2f;
		Pooled( chat, InstanceType.None, 6 );

		TimedEffect( "Effect_Daze", 10, 1f );
		TimedEffect( "Effect_Casting_Icon", 4, 1f );
		foreach( string n in new[] { "Effect_AoEAttackDust", "Effect_SmokeDeath", "Effect_BossKnockbackDust", "Effect_Explosion" } )
		{
			TimedEffect( n, 10, 0.5f );
		}
		// Floor blood stays for 5 seconds and is pooled under the BloodFloor type.
		TimedEffect( "Effect_Blood_Floor", 20, 5f, InstanceType.BloodFloor );
		// PoolOnly prefabs get no EffectReturn, unlike TimedEffect ones.
		PoolOnly( "Effect_GravityCrater", 2 );
		foreach( string n in new[] { "Effect_Zap_01", "Effect_ZapBoss", "Effect_Burning", "Effect_BurnBoss", "Effect_FreezeBoss" } )
		{
			PoolOnly( n, 20 );
		}
		foreach( string n in new[] { "Effect_FrozenBig_01", "Effect_FrozenSmall_01", "Effect_FrozenSmall_02" } )
		{
			// The frozen effects also get RenderLayerOrdererTK2D.
			PoolOnly( n, 20 ).AddComponent<RenderLayerOrdererTK2D>();
		}

		// Projectile.
		GameObject arrow = Prefab( "Projectile_Arrow" );
		Projectile p = arrow.AddComponent<Projectile>();
		p.m_sprite = Child<SpriteRenderer>( arrow.transform, "Sprite" );
		Pooled( arrow, InstanceType.Arrow, 30 );

		BuildSpells();
	}

	static T UnitRoot<T>( string name, int count ) where T : Unit
	{
		GameObject go = Prefab( name );
		Transform center = Make( "Pivot_Center", go.transform ).transform;
		// Pivot_Feet is a child of Pivot_Center, so it follows the centre pivot.
		Transform feet = Make( "Pivot_Feet", center ).transform;
		go.AddComponent<Effectable>();
		go.AddComponent<UnitManipulator>();
		go.AddComponent<RenderLayerOrderer>();
		// The class-specific component is added after the three shared components. It is returned
		// so that callers can attach health bars.
		T u = go.AddComponent<T>();
		u.m_pivotCenter = center;
		u.m_pivotFeet = feet;
		Pooled( go, InstanceType.None, count );
		return u;
	}

	static T Bar<T>( Transform parent, string name ) where T : ValueBar
	{
		T bar = Child<T>( parent, name );
		// Health bars fill at speed 2, while the inspect screen's value bars use 0.
		bar.m_fillSpeed = 2f;
		bar.m_barValue = Sprite( bar.transform, "Bar" ).transform;
		return bar;
	}

	static void Model( string name, InstanceType type, int count, string attackEvent, bool skull, bool hero, bool boss, string kind )
	{
		GameObject go = Prefab( name );
		Transform t = go.transform;
		Skeleton sk = go.AddComponent<Skeleton>();
		Animator a = Anim( go );
		go.AddComponent<AnimationManager>();
		go.AddComponent<UnitCollider>();
		BoxCollider col = go.AddComponent<BoxCollider>();
		// The collider is 0.5 wide and 0.8 tall, with its centre raised 0.4. Its bottom edge
		// therefore sits at the model's origin.
		col.size = new Vector3( 0.5f, 0.8f, 0.2f );
		col.center = new Vector3( 0f, 0.4f, 0f );

		sk.m_pivot = At( t, "Pivot", 0f, 0.4f );
		sk.m_shadow = Child<SpriteRenderer>( t, "Shadow" ).transform;
		// The shadow is pushed 0.1 along z, behind the body.
		sk.m_shadow.localPosition = new Vector3( 0f, 0f, 0.1f );
		sk.m_chatPivot = At( t, "ChatPivot", 0f, 1f );
		sk.m_spellCastIconPivot = At( t, "SpellCastIconPivot", 0f, 1.2f );
		sk.m_projectilePivot = At( t, "ProjectilePivot", 0.3f, 0.5f );
		SpriteRenderer body = Child<SpriteRenderer>( t, "Body" );
		sk.m_armL2 = Child<SpriteRenderer>( t, "ArmL2" );
		sk.m_armL2.sprite = new Sprite { name = "Arrow" };
		sk.m_weapon1 = Child<SpriteRenderer>( t, "Weapon1" );
		sk.m_weapon1.sprite = new Sprite { name = "Weapon_" + kind };
		// m_sprites lists the body, arm and weapon renderers, but not the shadow.
		sk.m_sprites = new SpriteRenderer[] { body, sk.m_armL2, sk.m_weapon1 };
		sk.m_projectileHit = new Sprite { name = "ProjectileHit" };

		Clip( a, "Idle", 1f, true );
		Clip( a, "Walking", 0.6f, true );
		Clip( a, "Attack", 0.5f, false, attackEvent );
		Clip( a, "Hit", 0.3f, false );
		Clip( a, "Cheer", 0.8f, false );
		Clip( a, "Panic", 0.6f, true );
		Clip( a, "Exploded", 0.5f, true );
		Clip( a, "DeathStart", 0.4f, false );
		if( skull )
			Clip( a, "Dead", 0.8f, false, "SpawnSkull@0.5" );
		else
			Clip( a, "Dead", 0.8f, false );
		// Idle and Walking switch in both directions on the Walking condition: true to enter
		// Walking, false to leave it.
		a.AddTransition( "Idle", "Walking", "Walking", true );
		a.AddTransition( "Walking", "Idle", "Walking", false );
		a.AddTransition( "Attack", "Idle" );
		a.AddTransition( "Hit", "Idle" );
		a.AddTransition( "Cheer", "Idle" );
		a.AddTransition( "Panic", "Idle", "Panic", false );
		a.AddTransition( "Exploded", "Idle", "Exploded", false );
		// Panic, Exploded and Dead each return to Idle when their own condition turns false.
		a.AddTransition( "Dead", "Idle", "Dead", false );
		if( hero )
		{
			Clip( a, "Cast", 0.6f, false, "CastSpell@0.4" );
			a.AddTransition( "Idle", "Cast", "Cast", true );
			a.AddTransition( "Cast", "Idle", "Cast", false );
			// An attack, a hit or a walk waits for the cast (its CastSpell event) to end.
			foreach( string s in new[] { "Attack", "Hit", "Walking" } )
				a.AddCondition( s, "Cast", false );
		}
		if( boss )
		{
			Clip( a, "Cast", 0.6f, false, "StartSpellCast@0.1", "CastSpell@0.5" );
			a.AddTransition( "Idle", "Cast", "Cast", true );
			a.AddTransition( "Cast", "Idle", "Cast", false );
			// Attack02 has a single event, DoKnockback, so events[0] is that event. Its float
			// parameter is set to 3.
			AnimationClip knock = Clip( a, "Attack02", 0.6f, false, "DoKnockback@0.4" );
			knock.events[0].floatParameter = 3f;
			a.AddTransition( "Attack02", "Idle", "Attack02", false );
			// Only SpikyBeast gets the Charge clip and a trigger volume 1.5 by 1 by 1. The volume
			// deals 15 damage and knocks back with potency 2 over a 3 by 1.5 area.
			if( kind == "SpikyBeast" )
			{
				Clip( a, "Charge", 0.5f, false, "BossSpikyBeastCharge@0.3" );
				a.AddTransition( "Charge", "Idle", "Charge", false );
				GameObject charge = Make( "ChargeVolume", t );
				BoxCollider cc = charge.AddComponent<BoxCollider>();
				cc.isTrigger = true;
				cc.size = new Vector3( 1.5f, 1f, 1f );
				DamageVolume dv = charge.AddComponent<DamageVolume>();
				dv.m_effects = new Effect[] { Fx( eEffect.Damage, 15f, 0f ), Fx( eEffect.Knockback, 2f, 0f, 3f, 1.5f ) };
				sk.m_damageVolume = dv;
			}
		}

		Pooled( go, type, count );
	}

	static Transform At( Transform parent, string name, float x, float y )
	{
		Transform c = Make( name, parent ).transform;
		c.localPosition = new Vector3( x, y, 0f );
		return c;
	}

	static Effect Fx( eEffect effect, float potency, float duration, float dx = 0f, float dy = 0f )
	{
		Effect e = new Effect();
		e.effect = effect;
		e.m_potency = potency;
		e.m_duration = duration;
		// dx and dy become the effect's dimensions, with z always 0.
		e.m_dimentions = new Vector3( dx, dy, 0f );
		return e;
	}

	static GameObject PoolOnly( string name, int count )
	{
		return Pooled( Prefab( name ), InstanceType.None, count );
	}

	// ---- spells ----

	static T MakeSpell<T>( string name, Spell spell, float rx, float ry, float duration, Effect[] effects, bool star = true ) where T : Skill
	{
		GameObject go = Prefab( name );
		GameObject starObject = null;
		if( star )
		{
			starObject = Make( "Star", go.transform );
			Clip( Anim( starObject ), "Star", 0.4f, false );
			// The star returns itself after 0.4 seconds, the same length as its clip.
			starObject.AddComponent<EffectReturn>().m_returnTime = 0.4f;
		}
		GameObject animation = Make( "Animation", go.transform );
		SpriteRenderer aoe = Child<SpriteRenderer>( go.transform, "AOE" );
		T sk = go.AddComponent<T>();
		sk.m_star = starObject;
		sk.m_animation = animation;
		sk.m_AOESprite = aoe;
		sk.m_spell = spell;
		sk.m_shape = Skill.eShape.Circle;
		sk.m_dimentions = new Vector2( rx, ry );
		sk.m_duration = duration;
		// Every spell starts with a 5-second cooldown and auto-apply on. Callers change these
		// values afterwards where they need to.
		sk.m_cooldownTime = 5f;
		sk.m_autoApply = true;
		sk.m_effect = effects;
		// Each spell prefab is pooled twice.
		Pooled( go, InstanceType.None, 2 );
		return sk;
	}

	// The war's spell buttons along the bottom of the screen ("SkillManager/Spells/Spell_i"), hidden
	// until the war offers a spell; one for each player spell.
	static void SpellButtons( SkillManager sm )
	{
		Transform spells = Make( "Spells", sm.transform ).transform;
		// One button is made for each Spell value below None, taken as an integer. Button i sits
		// at x = -7.5 + 1.3 × i, so button 3 is at -3.6.
		sm.m_spellButtons = new uiButton[(int)global::Spell.None];
		sm.m_spellIcons = new tk2dSprite[sm.m_spellButtons.Length];
		for( int i = 0; i < sm.m_spellButtons.Length; i++ )
		{
			sm.m_spellButtons[i] = Button( spells, "Spell_" + i );
			sm.m_spellButtons[i].transform.localPosition = new Vector3( -7.5f + 1.3f * i, -4.2f, 0f );
			sm.m_spellIcons[i] = Sprite( sm.m_spellButtons[i].transform, "SpellIcon" );
			sm.m_spellButtons[i].gameObject.SetActive( false );
		}
	}

	static void BuildSpells()
	{
		// The whirlwind parent has no effects of its own. The work is done by its child below,
		// which starts inactive.
		SkillWhirlwindParent ww = MakeSpell<SkillWhirlwindParent>( "Spell_Whirlwind", global::Spell.Whirlwind, 3f, 1.5f, 4f, new Effect[0] );
		GameObject child = Make( "Whirlwind", ww.transform );
		child.SetActive( false );
		SkillWhirlwind sw = child.AddComponent<SkillWhirlwind>();
		sw.m_autoCast = true;
		sw.m_autoApply = false;
		// The child has its own smaller area (1 by 0.5) and a 3-second pickup. When it ends, it
		// puts units down and deals 10 damage.
		sw.m_dimentions = new Vector2( 1f, 0.5f );
		sw.m_duration = 3f;
		sw.m_effect = new Effect[] { Fx( eEffect.Pickup, 0f, 3f ) };
		sw.m_postEffect = new Effect[] { Fx( eEffect.Putdown, 0f, 0f ), Fx( eEffect.Damage, 10f, 0f ) };
		sw.m_xSpeed = new Vector2( 1f, 2f );
		sw.m_ySpeed = new Vector2( 0.5f, 1f );
		// The throw point is 2 units above the child, and the bounds sit 1.5 units on each side.
		sw.m_throwPoint = At( child.transform, "ThrowPoint", 0f, 2f );
		sw.m_boundsLeft = At( child.transform, "BoundsLeft", -1.5f, 0f );
		sw.m_boundsRight = At( child.transform, "BoundsRight", 1.5f, 0f );
		ww.m_whirlwind = sw;

		SkillFire meteor = MakeSpell<SkillFire>( "Spell_Meteor", global::Spell.Meteor, 1.5f, 0.75f, 1f, new[] { Fx( eEffect.Damage, 25f, 0f ), Fx( eEffect.Explode, 1.5f, 0f, 1.5f, 0.75f ) } );
		// The debris name must match the Effect_MeteoriteScorch pool registered at the end of this
		// method. Fire's Effect_FireScorch works the same way.
		meteor.m_debris = "Effect_MeteoriteScorch";
		MakeSpell<SkillFire>( "Spell_FireRain", global::Spell.FireRain, 2f, 1f, 2f, new[] { Fx( eEffect.Burn, 3f, 4f ) } );
		MakeSpell<SkillFire>( "Spell_Gravity", global::Spell.Gravity, 2f, 1f, 2f, new[] { Fx( eEffect.Gravity, 3f, 2f ) } );
		MakeSpell<SkillFire>( "Spell_BlackHole", global::Spell.BlackHole, 2.5f, 1.25f, 2f, new[] { Fx( eEffect.Suck, 2f, 2f ) } );
		MakeSpell<SkillResurrect>( "Spell_RaiseDead", global::Spell.SummonSkeletons, 3f, 1.5f, 2f, new Effect[0] );
		SkillFire fire = MakeSpell<SkillFire>( "Spell_Fire", global::Spell.Fire, 1.5f, 0.75f, 1f, new[] { Fx( eEffect.Damage, 15f, 0f ), Fx( eEffect.Burn, 3f, 3f ) } );
		fire.m_debris = "Effect_FireScorch";
		SkillChain chain = MakeSpell<SkillChain>( "Spell_ChainLightning", global::Spell.ChainLightning, 2f, 1f, 1f, new[] { Fx( eEffect.Zap, 10f, 1f ) } );
		chain.m_lockPos = true;
		// Chain lightning turns auto-apply back off after MakeSpell. It also gets a 0.3-second
		// Beam clip on its Animation child.
		chain.m_autoApply = false;
		Clip( Anim( chain.m_animation ), "Beam", 0.3f, false );
		SkillStorm storm = MakeSpell<SkillStorm>( "Spell_LightningStorm", global::Spell.Lightning, 3f, 1.5f, 3f, new[] { Fx( eEffect.Damage, 10f, 0f ) } );
		// The storm refers to its hits by the name Spell_LightningHit, which is pooled six times
		// below.
		storm.m_attackPrefabName = "Spell_LightningHit";
		MakeSpell<SkillGaleForceWind>( "Spell_GaleForceWinds", global::Spell.GaleForceWinds, 4f, 2f, 3f, new[] { Fx( eEffect.Pushback, 5f, 3f ) } );
		MakeSpell<SkillFire>( "Spell_Freeze", global::Spell.Freeze, 2f, 1f, 1f, new[] { Fx( eEffect.Freeze, 10f, 3f ) } );
		SkillRollUp snow = MakeSpell<SkillRollUp>( "Spell_Snowball", global::Spell.Snowball, 0.5f, 0.5f, 4f, new[] { Fx( eEffect.Pickup, 0f, 4f ) } );
		snow.m_postEffect = new Effect[] { Fx( eEffect.Putdown, 0f, 0f ), Fx( eEffect.Damage, 20f, 0f ) };
		GameObject ball = Make( "Ball", snow.transform );
		snow.m_rollingGraphics = ball;
		snow.m_rollupGraphicsTransform = ball.transform;
		// The HighShaman's lightning uses Spell.None and is built without a star.
		MakeSpell<SkillFire>( "Spell_HighShamanLightning", global::Spell.None, 0.6f, 0.3f, 0.5f, new[] { Fx( eEffect.Damage, 12f, 0f ) }, false );

		// These names must stay the same as the strings given to the storm and the scorch debris
		// above.
		TimedEffect( "Spell_LightningHit", 6, 0.4f, InstanceType.Skill_Lightning );
		TimedEffect( "Effect_FireScorch", 4, 6f, InstanceType.Skill_FireScorch );
		TimedEffect( "Effect_MeteoriteScorch", 4, 6f, InstanceType.Skill_MeteoriteScorch );
	}
}
