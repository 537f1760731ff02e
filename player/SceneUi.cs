/*
 * Builds the game's screens: HUD parts, tooltip, error and connect messages, pooled popups, the
 * map, battle inspect, prebattle, post round, credits and shop. Most builders create a root, add
 * its manager component, and fill the manager's fields with children made by the shared Make,
 * Text, Shadow, Sprite and Button helpers. BuildCredits finds ScreenMap in s_roots by name, so the
 * map must be built first. BuildPostRound needs the GameManager root with its m_boardPrefab
 * already set. PickerClasses and SlotGems fix the order of the class and gem slots, and
 * SceneInspect also uses PickerClasses.
 */
using System;
using UnityEngine;
using Briteto;

// The screens: HUD, popups, map with its nodes, battle inspect, prebattle, post round and results.
public static partial class Scene
{
	// One map node per battle column of the bundled battle sheet (node i shows the battle with id i).
	static int NodeCount
	{
		get
		{
			TextAsset sheet = Resources.Load( "Battles" ) as TextAsset;
			// Loads the Battles text asset on every read and counts the comma-separated fields of
			// its first line, minus one. A header "a,0,1,2" gives 3 nodes.
			return sheet.text.Split( '\n' )[0].Split( ',' ).Length - 1;
		}
	}

	static uiBuyPopup BuyPopup( Transform parent )
	{
		uiBuyPopup p = Child<uiBuyPopup>( parent, "uiBuyPopup" );
		Transform t = p.transform;
		p.m_buyBtn = Button( t, "Button_Buy", "Buy" );
		p.m_cancelBtn = Button( t, "Button_Cancel", "Cancel" );
		p.m_screenFadeBtn = Button( t, "ScreenFade" );
		p.m_costText = Text( t, "Text - Cost" );
		p.m_descriptionText = Shadow( t, "Description" );
		return p;
	}

	static uiPlayerInfo PlayerInfo( Transform parent )
	{
		uiPlayerInfo p = Child<uiPlayerInfo>( parent, "uiPlayerInfo" );
		Transform t = p.transform;
		p.m_goldParent = Make( "Gold", t );
		p.m_goldDisplay = Text( p.m_goldParent.transform, "Text - Gold" );
		p.m_goldTrayPulse = Sprite( p.m_goldParent.transform, "GoldTrayPulse", "Icon_Gold" );
		p.m_medallionParent = Make( "Medallions", t );
		p.m_medallionDisplay = Text( p.m_medallionParent.transform, "Text - Medallions" );
		p.m_medallionTrayPulse = Sprite( p.m_medallionParent.transform, "MedallionTrayPulse", "Icon_Medallion" );
		// The buy-medallions button sits inside the Medallions group. Its Plus child is stored
		// separately on the info panel.
		p.m_buyMedallionButton = Button( p.m_medallionParent.transform, "Button_BuyMedallions" );
		p.m_medallionPlus = Make( "Plus", p.m_buyMedallionButton.transform );
		p.m_starDisplay = Make( "Stars", t );
		p.m_starText = Text( p.m_starDisplay.transform, "Text - Stars" );
		return p;
	}

	static void BuildTooltip()
	{
		GameObject go = Root( "TooltipManager" );
		TooltipManager tm = go.AddComponent<TooltipManager>();
		tm.m_tooltip = Make( "Tooltip", go.transform );
		tm.m_text = Text( tm.m_tooltip.transform, "Text" );
		// A shown tooltip is given 2 seconds of display time.
		tm.m_displayTime = 2f;
	}

	static void BuildErrorMessage()
	{
		GameObject go = Root( "uiErrorMessage" );
		uiErrorMessage em = go.AddComponent<uiErrorMessage>();
		em.m_content = Make( "Content", go.transform );
		em.m_title = Shadow( em.m_content.transform, "Title" );
		em.m_body = Text( em.m_content.transform, "Body" );
		em.m_closeButton = Button( em.m_content.transform, "Button_Close", "Close" );
	}

	// Shown while the game retries a lost server (NetworkManager).
	static void BuildConnectMessage()
	{
		GameObject go = Root( "uiConnectMessage" );
		uiConnectMessage cm = go.AddComponent<uiConnectMessage>();
		cm.content = Make( "Content", go.transform );
		cm.attemptLbl = Text( cm.content.transform, "Text - Attempts" );
		cm.messageLbl = Text( cm.content.transform, "Text - Message" );
	}

	static void BuildGoldRushBar()
	{
		GameObject go = Root( "GoldRushBar" );
		uiGoldRushBar bar = go.AddComponent<uiGoldRushBar>();
		bar.m_goldRush = Make( "GoldRush", go.transform );
		// GoldRush starts inactive while Idle stays active, so the bar first appears in its idle
		// state.
		bar.m_goldRush.SetActive( false );
		bar.m_idle = Make( "Idle", go.transform );
	}

	// ---- pooled UI prefabs ----

	static void BuildUiPrefabs()
	{
		// The message popup (tutorial messages, ad offers).
		GameObject msg = Prefab( uiPopupMessage.PoolObjectName );
		// The prefab is named after uiPopupMessage.PoolObjectName, so its pooled copies carry the
		// name that the component class exposes.
		uiPopupMessage pm = msg.AddComponent<uiPopupMessage>();
		pm.m_body = Text( msg.transform, "Body" );
		pm.m_title = Shadow( msg.transform, "Title" );
		pm.m_acceptButton = SlicedButton( msg.transform, "Button_Accept", "OK" );
		pm.m_extraButton = SlicedButton( msg.transform, "Button_Extra", "" );
		pm.m_cancelButton = SlicedButton( msg.transform, "Button_Cancel", "Cancel" );
		pm.m_fadeButton = Button( msg.transform, "ScreenFade" );
		Pooled( msg, InstanceType.None, 3 );

		// The library's buttons (spells and fragments in the equip popups).
		GameObject lib = Button<uiLibraryButton>( s_prefabs, "UI_LibraryButton" ).gameObject;
		uiLibraryButton lb = lib.GetComponent<uiLibraryButton>();
		lb.m_art = Sprite( lib.transform, "Art" );
		lb.m_costParent = Make( "Cost", lib.transform );
		lb.m_currencySprite = Sprite( lb.m_costParent.transform, "Currency" );
		lb.m_costText = Shadow( lb.m_costParent.transform, "CostText" );
		lb.m_equipSprite = Sprite( lib.transform, "Equipped" ).gameObject;	// SetLayer sorts its renderer
		lb.m_glow = Make( "Glow", lib.transform );
		Sprite( lb.m_glow.transform, "GlowSprite" );	// SetLayer sorts the glow's first child
		lb.m_new = Make( "New", lib.transform );
		// Exactly three attribute sprites are made, held in index order 0 to 2.
		lb.m_attributes = new tk2dSprite[] { Sprite( lib.transform, "Attribute0" ), Sprite( lib.transform, "Attribute1" ), Sprite( lib.transform, "Attribute2" ) };
		// The library pool holds 24 buttons.
		Pooled( lib, InstanceType.None, 24 );

		uiPopupSpellEquip se = Prefab( "Popup_SpellEquipMenu" ).AddComponent<uiPopupSpellEquip>();
		// PopupMenu fills the fields shared by every equip menu. It writes the purchase group, buy
		// button and icon straight into this subclass's own fields through its out parameters.
		PopupMenu( se, out se.m_purchaseGroup, out se.m_buyButton, out se.m_purchaseIcon );
		se.m_menuTitleString = "ui_title_spells";

		uiPopupFragmentEquip fe = Prefab( "Popup_FragmentEquipMenu" ).AddComponent<uiPopupFragmentEquip>();
		PopupMenu( fe, out fe.m_purchaseGroup, out fe.m_buyButton, out fe.m_purchaseIcon );
		// fragmentScroll takes the scroll area that PopupMenu has just created. Moving this line
		// above the PopupMenu call would copy an unset field.
		fe.fragmentScroll = fe.m_scrollArea;
		fe.m_menuTitleString = "ui_title_fragments";
	}

	// An equip popup, pooled once: the menu's parts and its purchase group (a buy button and an icon).
	static void PopupMenu( uiPopupMenu m, out GameObject purchaseGroup, out uiButton buyButton, out tk2dSprite purchaseIcon )
	{
		Transform t = m.transform;
		m.m_buttonClose = Button( t, "Button_Close", "Close" );
		m.m_buttonAccept = Button( t, "Button_Accept", "Equip" );
		m.m_menuTitleText = Shadow( t, "Title" );
		m.m_itemNameText = Shadow( t, "ItemName" );
		m.m_itemDescriptionText = Text( t, "ItemDescription" );
		// The UI item and BoxCollider make the scroll area hit-testable. Its contentContainer is
		// the Content child, which is also m_contentParent, so items added there scroll together.
		GameObject scroll = Make( "ScrollArea", t, typeof( tk2dUIItem ), typeof( BoxCollider ) );
		m.m_scrollArea = scroll.AddComponent<tk2dUIScrollableArea>();
		m.m_content2DUIParent = scroll.GetComponent<tk2dUIItem>();
		m.m_contentParent = Make( "Content", scroll.transform ).transform;
		m.m_scrollArea.contentContainer = m.m_contentParent.gameObject;
		m.m_unavailableReasonText = Text( t, "UnavailableReason" );
		m.m_screenFade = Make( "ScreenFade", t );
		purchaseGroup = Make( "Purchase", t );
		buyButton = Button( purchaseGroup.transform, "Button_Buy", "Buy" );
		purchaseIcon = Sprite( purchaseGroup.transform, "Icon" );
		// Pooling comes last, after every field is set. Only one copy of each equip menu exists.
		Pooled( m.gameObject, InstanceType.None, 1 );
	}

	// ---- the map ----

	static void BuildMap()
	{
		GameObject go = Root( "ScreenMap" );
		ScreenMap map = go.AddComponent<ScreenMap>();
		PanZoom pz = go.AddComponent<PanZoom>();
		MeshRenderer bg = Make( "Map_Background", go.transform, typeof( MeshRenderer ) ).GetComponent<MeshRenderer>();
		// The map background's bounds are set to 40 by 24 units around its origin. PanZoom
		// receives this renderer as its background.
		bg.localBounds = new Bounds( Vector3.zero, new Vector3( 40f, 24f, 0f ) );
		pz.background = bg;

		Transform nodes = Make( "Nodes", go.transform ).transform;
		// NodeCount is read once here, so the battle sheet is parsed only once for the loop.
		int count = NodeCount;
		map.m_nodes = new uiBattleButton[count];
		for( int i = 0; i < count; i++ )
		{
			uiBattleButton b = Button<uiBattleButton>( nodes, "Node_" + i );
			// Nodes are laid out ten to a row, 1.6 units apart across and 2 units apart upward.
			// Node_23 sits at (4.8, 4, 0).
			b.transform.localPosition = new Vector3( ( i % 10 ) * 1.6f, ( i / 10 ) * 2f, 0f );	// a new player's map opens on Node_0
			b.m_mapNode = Make( "MapNode", b.transform );
			GameObject burst = Make( "Effect_StarBurst", b.m_mapNode.transform );
			burst.SetActive( false );
			// Each node gets three star sprites, all hidden when built.
			b.m_stars = new GameObject[3];
			for( int s = 0; s < 3; s++ )
			{
				b.m_stars[s] = Sprite( b.transform, "Star" + s, "Icon_Star" ).gameObject;
				b.m_stars[s].SetActive( false );
			}
			map.m_nodes[i] = b;
		}

		// A troll standing on the map; tapping him counts towards "Fed Up" (ACH_011).
		GameObject jerk = Make( "Figure_Troll", go.transform, typeof( tk2dUIItem ), typeof( BoxCollider ), typeof( TapJerk ) );
		// The troll figure is placed at (-8, 4) on the map. Its collider and UI item let taps
		// reach TapJerk.
		jerk.transform.localPosition = new Vector3( -8f, 4f, 0f );
		Sprite( jerk.transform, "Sprite", "Icon_Troll" );
	}

	// ---- battle inspect ----

	static void BuildBattleInspect()
	{
		GameObject go = Root( "uiBattleInspect" );
		uiBattleInspect bi = go.AddComponent<uiBattleInspect>();
		GameObject c = Make( "Content", go.transform );
		bi.m_content = c;
		Transform t = c.transform;
		bi.m_start = Button( t, "Button_Start", "Start" );
		bi.m_back = Button( t, "Button_Back", "Back" );
		bi.m_unlock = Button( t, "Button_Unlock", "Unlock" );
		bi.m_fadeBtn = Button( t, "ScreenFade" );
		bi.m_title = Shadow( t, "Title" );
		bi.m_heroTitle = Shadow( t, "HeroTitle" );
		bi.m_starsParent = Make( "Stars", t );
		bi.m_starText = Shadow( bi.m_starsParent.transform, "StarText" );

		BattleInspectGameModeHolder gm = Child<BattleInspectGameModeHolder>( t, "GameModes" );
		// Eight game-mode slots are built in advance and stored in order.
		gm.m_slots = new uiButtonTooltip[8];
		for( int i = 0; i < gm.m_slots.Length; i++ )
		{
			gm.m_slots[i] = Button<uiButtonTooltip>( gm.transform, "GameMode" + i );
			gm.m_slots[i].gameObject.SetActive( false );	// AddGameMode shows the used ones
		}
		bi.m_gameModeHolder = gm;

		bi.m_heroBtnsParent = Make( "Heroes", t );
		// This hero order puts Lancer before Thrower, like Classes in SceneUnits, while
		// PickerClasses puts Thrower first. m_heroButtons follows this list.
		UnitClass[] heroes = { UnitClass.Swordman, UnitClass.Archer, UnitClass.Infantry, UnitClass.Heavy, UnitClass.Lancer, UnitClass.Thrower };
		bi.m_heroButtons = new uiHeroButton[heroes.Length];
		for( int i = 0; i < heroes.Length; i++ )
		{
			uiHeroButton h = Button<uiHeroButton>( bi.m_heroBtnsParent.transform, "Hero_" + heroes[i] );
			h.m_class = heroes[i];
			// All inspect hero buttons are marked as not allied.
			h.m_allyHero = false;
			bi.m_heroButtons[i] = h;
		}

		bi.m_objectivesParent = Make( "Objectives", t );
		bi.m_objectives = new UIObjective[3];
		for( int i = 0; i < 3; i++ )
		{
			bi.m_objectives[i] = Objective( bi.m_objectivesParent.transform, "Objective" + i );
		}
		// BuildRevive places its button under bi.m_content, so it must run after m_content is
		// assigned above.
		BuildRevive( bi );
	}

	// The inspect's revive button (its label shows the price) and the revive popup it opens.
	static void BuildRevive( uiBattleInspect bi )
	{
		bi.m_revive = Button( bi.m_content.transform, "Button_Revive", "Revive" );
		// The revive popup is a separate root, not a child of the inspect screen.
		GameObject go = Root( "uiPopupReviveHero" );
		uiPopupReviveHero rp = go.AddComponent<uiPopupReviveHero>();
		rp.m_content = Make( "Content", go.transform );
		Transform t = rp.m_content.transform;
		rp.m_reviveBtn = Button( t, "Button_Revive", "Revive" );
		rp.m_askFriendsBtn = Button( t, "Button_AskFriends", "Ask friends" );
		rp.m_closeBtn = Button( t, "Button_Close", "Close" );
		rp.m_screenFadeBtn = Button( t, "ScreenFade" );
		rp.m_heroNameText = Shadow( t, "HeroName" );
		rp.m_heroIcon = Sprite( t, "HeroIcon" );
		rp.m_downTimeText = Text( t, "Text - DownTime" );
		rp.m_costText = Text( t, "Text - Cost" );
	}

	static UIObjective Objective( Transform parent, string name )
	{
		UIObjective o = Child<UIObjective>( parent, name );
		o.m_icon = Sprite( o.transform, "Icon" );
		o.m_star = Sprite( o.transform, "Star", "Icon_Star" );
		o.m_text = Text( o.transform, "Text" );
		return o;
	}

	// ---- prebattle ----

	static readonly UnitClass[] PickerClasses = { UnitClass.Swordman, UnitClass.Archer, UnitClass.Infantry, UnitClass.Heavy, UnitClass.Thrower, UnitClass.Lancer };
	static readonly GemType[] SlotGems = { GemType.Red, GemType.Blue, GemType.Green, GemType.Yellow, GemType.Purple, GemType.Orange };

	/// <summary>
	/// Fills a holder's anchor, icons and backgrounds, and records which side (player or enemy) it
	/// shows.
	/// </summary>
	static void UnitHolder( uiUnitHolder h, UnitControl control )
	{
		Transform t = h.transform;
		h.m_unitControl = control;
		h.m_unitAnchor = Make( "UnitAnchor", t ).transform;
		h.m_classIcon = Sprite( t, "ClassIcon" );
		h.m_back1 = Sprite( t, "Back1" );
		h.m_back2 = Sprite( t, "Back2" );
		h.m_thisIcon = Make( "ThisIcon", t, typeof( MeshRenderer ) ).GetComponent<MeshRenderer>();
		h.m_weakIcon = Make( "WeakIcon", t, typeof( MeshRenderer ) ).GetComponent<MeshRenderer>();
	}

	static void BuildPrebattle()
	{
		GameObject go = Root( "ScreenPrebattle" );
		ScreenPrebattle sp = go.AddComponent<ScreenPrebattle>();
		Transform t = go.transform;

		sp.m_bBattle = Button( t, "Button_Battle", "Battle" );
		sp.m_playerArmySizeText = Text( t, "Text - PlayerArmySize" );
		sp.m_enemyArmySizeText = Text( t, "Text - EnemyArmySize" );
		sp.m_playerHeroNameText = Shadow( t, "PlayerHeroName" );
		sp.m_enemyHeroNameText = Shadow( t, "EnemyHeroName" );
		sp.m_playerAnchor = Make( "PlayerHeroAnchor", t ).transform;
		sp.m_enemyAnchor = Make( "EnemyHeroAnchor", t ).transform;
		sp.m_heroSelectAnchor = Make( "HeroSelect", t ).transform;

		// The hero select button is built under s_prefabs as a template for the screen, not as a
		// part of the screen itself.
		sp.m_heroSelectBtnPrefab = Button<uiPrebattleHeroSelectButton>( s_prefabs, "Button_PrebattleHero" ).gameObject;

		sp.m_playerArmyDisplay = Make( "PlayerArmy", t );
		sp.m_playerUI = new uiGemButton[SlotGems.Length];
		for( int i = 0; i < SlotGems.Length; i++ )
		{
			uiGemButton g = Button<uiGemButton>( sp.m_playerArmyDisplay.transform, "Gem_" + SlotGems[i] );
			g.m_gemType = SlotGems[i];
			UnitHolder( g.gameObject.AddComponent<uiUnitHolder>(), UnitControl.Player );
			sp.m_playerUI[i] = g;
		}

		sp.m_enemyArmyDisplay = Make( "EnemyArmy", t );
		// Enemy slots match the player slots in count but carry no gem type. Only their
		// GameObjects are kept.
		sp.m_enemyUI = new GameObject[SlotGems.Length];
		for( int i = 0; i < SlotGems.Length; i++ )
		{
			uiButtonTooltip tip = Button<uiButtonTooltip>( sp.m_enemyArmyDisplay.transform, "Enemy_" + i );
			UnitHolder( tip.gameObject.AddComponent<uiUnitHolder>(), UnitControl.Enemy );
			sp.m_enemyUI[i] = tip.gameObject;
		}

		// The class picker (a gem slot's click opens it); its cancel and fade close it. The screen
		// itself is left with the back button (Escape).
		sp.m_goClassSelect = Make( "ClassSelect", t );
		sp.m_bCancel = Button( sp.m_goClassSelect.transform, "Button_Cancel", "Cancel" );
		sp.m_bFade = Button( sp.m_goClassSelect.transform, "ScreenFade" );
		sp.m_selectClassUI = new uiUnitHolder[PickerClasses.Length];
		for( int i = 0; i < PickerClasses.Length; i++ )
		{
			uiClassButton cb = Button<uiClassButton>( sp.m_goClassSelect.transform, "Class_" + PickerClasses[i] );
			uiUnitHolder h = cb.gameObject.AddComponent<uiUnitHolder>();
			UnitHolder( h, UnitControl.Player );
			// Each picker holder's class is assigned after UnitHolder, which does not set it.
			h.m_unitClass = PickerClasses[i];
			sp.m_selectClassUI[i] = h;
		}

		Transform spells = Make( "Spells", t ).transform;
		sp.m_playerSpellButtons = new uiSpellButton[3];
		for( int i = 0; i < 3; i++ )
		{
			uiSpellButton s = Button<uiSpellButton>( spells, "Spell_" + i );
			// Spell buttons carry their own index, 0 to 2, matching their position in
			// m_playerSpellButtons.
			s.m_spellIndex = i;
			s.m_spellIcon = Sprite( s.transform, "SpellIcon" );
			s.m_lockedGroup = Make( "Locked", s.transform );
			s.m_costText = Text( s.m_lockedGroup.transform, "Text - Cost" );
			sp.m_playerSpellButtons[i] = s;
		}

		uiFragmentButton f = Button<uiFragmentButton>( t, "Fragment_0" );
		f.m_fragmentType = Fragment.Type.Combat;
		f.m_fragmentIcon = Sprite( f.transform, "FragmentIcon" );
		f.m_fragmentBack = Sprite( f.transform, "FragmentBack" );
		// Only one fragment button is made, for the Combat type.
		sp.m_playerFragments = new uiFragmentButton[] { f };
	}

	// ---- post round: progression and results ----

	static void BuildPostRound()
	{
		// Part of the board prefab: made with each board and destroyed with it (its OnDestroy takes
		// the results along), so every battle has fresh results.
		GameObject go = Make( "ScreenPostRound", s_roots.Find( r => r.name == "GameManager" ).GetComponent<GameManager>().m_boardPrefab.transform );
		ScreenPostRound pr = go.AddComponent<ScreenPostRound>();
		Transform t = go.transform;

		pr.m_goBattleProgression = Make( "BattleProgression", t );
		BattleProgressionManager bp = pr.m_goBattleProgression.AddComponent<BattleProgressionManager>();
		ValueBar bar = Child<ValueBar>( pr.m_goBattleProgression.transform, "ProgressBar" );
		bar.m_barValue = Sprite( bar.transform, "Bar" ).transform;
		bp.m_bar = bar;
		pr.m_nextButton = Button( t, "Button_Next", "Next" );

		pr.m_goBattleResults = Make( "BattleResults", t );
		BattleResultManager br = pr.m_goBattleResults.AddComponent<BattleResultManager>();
		Transform r = pr.m_goBattleResults.transform;
		br.m_content = Make( "Content", r );
		Transform c = br.m_content.transform;
		// The panel's Animator sits on the BattleResultManager's object, which hears its clips' events.
		br.m_animator = Anim( pr.m_goBattleResults );
		// Entry lasts 1 second with EntryAnimFinished at its end. ShowRewards lasts 0.5 seconds
		// with UnlockEntryAnimFinished at its end.
		Clip( br.m_animator, "Entry", 1f, false, "EntryAnimFinished@1.0" );
		Clip( br.m_animator, "ShowRewards", 0.5f, false, "UnlockEntryAnimFinished@0.5" );
		br.m_bannerAnimator = Anim( Make( "Banner", c ) );
		Clip( br.m_bannerAnimator, "BannerIn", 0.5f, false );
		br.m_sBannerMiddle = Sprite( br.m_bannerAnimator.transform, "BannerMiddle" );
		br.m_sBannerTipLeft = Sprite( br.m_bannerAnimator.transform, "BannerTipLeft" );
		br.m_sBannerTipRight = Sprite( br.m_bannerAnimator.transform, "BannerTipRight" );
		br.m_tmResult = Shadow( br.m_bannerAnimator.transform, "Result" );
		br.m_sBackground = Child<tk2dSlicedSprite>( c, "Background" );
		// The background's sliced sprite is made first, and its MeshRenderer is added afterwards.
		br.m_sBackground.gameObject.AddComponent<MeshRenderer>();

		br.m_objectiveContainter = Make( "Objectives", c );
		// The three result objectives are stored as m_stars and built with the same Objective
		// helper as the battle inspect.
		br.m_stars = new UIObjective[3];
		for( int i = 0; i < 3; i++ )
		{
			br.m_stars[i] = Objective( br.m_objectiveContainter.transform, "Objective" + i );
		}
		br.m_goldHolder = Make( "Gold", c );
		br.m_goldText = Shadow( br.m_goldHolder.transform, "GoldText" );
		br.m_medallionHolder = Make( "Medallions", c );
		br.m_medallionText = Shadow( br.m_medallionHolder.transform, "MedallionText" );

		br.m_rewardContent = Make( "Rewards", c );
		br.m_rewardsHolder = Make( "RewardsHolder", br.m_rewardContent.transform );
		br.m_heroNameText = Shadow( br.m_rewardContent.transform, "HeroName" );
		br.m_spellNameText = Shadow( br.m_rewardContent.transform, "SpellName" );
		br.m_spellSprite = Sprite( br.m_rewardContent.transform, "SpellSprite" );
		br.m_fragment = Make( "Fragment", br.m_rewardContent.transform );
		br.m_fragmentSprite = Sprite( br.m_fragment.transform, "FragmentSprite" );
		br.m_fragmentNameText = Shadow( br.m_fragment.transform, "FragmentName" );

		// RewardTray is a separate prefab with a tk2dSprite, kept on the result manager as a
		// template.
		br.m_rewardsTrayPrefab = Prefab( "RewardTray", typeof( tk2dSprite ) );

		// The continue control is built from a UI item and a collider with a separate Label text,
		// rather than through Button.
		br.m_btContinue = Make( "Button_Continue", c, typeof( tk2dUIItem ), typeof( BoxCollider ) ).GetComponent<tk2dUIItem>();
		Text( br.m_btContinue.transform, "Label", "Continue" );

		uiUnlockBig ub = Child<uiUnlockBig>( r, "UnlockBig" );
		ub.m_backgroundAnim = Anim( Make( "Background", ub.transform ) );
		// The panel's Animator sits on the uiUnlockBig itself: its Exit clip ends with the animation
		// event Cleanup (Unity sends clip events to the Animator's own object), which gives the
		// shown model back to the pool.
		ub.m_panelAnim = Anim( ub.gameObject );
		foreach( Animator a in new[] { ub.m_backgroundAnim, ub.m_panelAnim } )
		{
			Clip( a, "Open", 0.5f, false );
			// Both animators get Open and Exit clips, but only the panel's Exit carries Cleanup.
			// The background's Exit has no events.
			Clip( a, "Exit", 0.5f, false, a == ub.m_panelAnim ? new[] { "Cleanup@0.5" } : new string[0] );
		}
		ub.m_unlocked = Make( "Unlocked", ub.m_panelAnim.transform );
		ub.m_unlockHolder = Make( "UnlockHolder", ub.m_panelAnim.transform ).transform;
		ub.m_fadeBtn = Button( ub.transform, "ScreenFade" );
		br.m_unlockBig = ub;
	}

	// The credits: Credits.txt rolled in a window 8 units high centred on the UI camera, one entry
	// prefab per line kind (Company, Title, Person, Sprite), behind a screen fade.
	static void BuildCredits()
	{
		Credits cr = Root( "Credits" ).AddComponent<Credits>();
		// The map (the main menu) has the button that rolls them.
		tk2dUIItem open = Button( s_roots.Find( r => r.name == "ScreenMap" ).transform, "Button_Credits", "Credits" ).GetComponent<tk2dUIItem>();
		// The credits button is placed at (8, 4) on the map.
		open.transform.localPosition = new Vector3( 8f, 4f, 0f );
		// A click sends the message StartCreditsRolling to the Credits object.
		open.sendMessageTarget = cr.gameObject;
		open.SendMessageOnClickMethodName = "StartCreditsRolling";
		cr.credits = Resources.Load( "Credits" ) as TextAsset;
		cr.creditsScrollSpeed = 2f;
		cr.creditsGroup = Make( "CreditsGroup", cr.transform );
		cr.screenFade = Sprite( cr.creditsGroup.transform, "ScreenFade" );
		// The fade is black at 0.8 alpha, so the screen behind it stays faintly visible.
		cr.screenFade.color = new Color( 0f, 0f, 0f, 0.8f );
		cr.scrollableWindow = Make( "Window", cr.creditsGroup.transform, typeof( BoxCollider ) );
		// The window's collider is 10 units wide and 8 units high.
		cr.scrollableWindow.GetComponent<BoxCollider>().size = new Vector3( 10f, 8f, 1f );
		cr.scrollableContent = Make( "Content", cr.scrollableWindow.transform );
		// The four entry prefabs are made under s_prefabs, not under the Credits root, and are
		// stored in this order.
		cr.creditObjectPrefabs = new GameObject[]
		{
			Shadow( s_prefabs, "Credit_Company" ).gameObject,
			Shadow( s_prefabs, "Credit_Title" ).gameObject,
			Text( s_prefabs, "Credit_Person" ).gameObject,
			Sprite( s_prefabs, "Credit_Sprite" ).gameObject,
		};
	}

	static void BuildShop()
	{
		GameObject go = Root( "ScreenShop" );
		ScreenShop shop = go.AddComponent<ScreenShop>();
		shop.m_content = Make( "Content", go.transform );
		shop.m_closeButton = Button( shop.m_content.transform, "Button_Close", "Close" );
	}
}
