using UnityEngine;
using Briteto;

/// <summary>
/// The unit inspect panel: it shows a class either as a unit or as a hero
/// (uiUnitHeroButton switches between the two). Opened from the map's button, closed by its back
/// button or the phone's back key (ClosePopups). For the picked class it shows the attribute bars
/// (class maximum, current level, next level) and the next level's price, and upgrades the class
/// for gold.
/// </summary>
public class UnitInspectManager : MonoBehaviour
{
	public enum Mode
	{
		Unit,
		Hero
	}

	public uiButton m_mapButton = null;	// the map's button that opens this screen
	public GameObject m_content = null;
	public uiButton m_backButton = null;
	public uiButton m_unitModeButton = null;
	public uiButton m_heroModeButton = null;
	public uiUnitHeroButton[] m_classButtons = null;	// one per player class

	public GameObject m_details = null;	// the picked class's part, hidden until a class is picked
	public DropShadowText m_nameText = null;
	public tk2dTextMesh m_levelText = null;
	public uiUnitAttributeBar[] m_attributeBars = null;
	public uiButton m_upgradeButton = null;	// its text shows the price in gold

	private Mode m_mode = Mode.Unit;
	private uiUnitHeroButton m_selected = null;
	private EventManager m_eventManager = null;
	private User m_user = null;

	private void Start()
	{
		m_eventManager = EventManager.Instance;
		m_user = User.Instance;

		m_mapButton.Button.OnClick += Open;
		m_backButton.Button.OnClick += Close;
		m_unitModeButton.Button.OnClick += () => SetMode( Mode.Unit );
		m_heroModeButton.Button.OnClick += () => SetMode( Mode.Hero );
		m_upgradeButton.Button.OnClick += UpgradeClicked;
		foreach( uiUnitHeroButton button in m_classButtons )
		{
			uiUnitHeroButton clicked = button;
			button.Button.OnClick += () => ClassClicked( clicked );
		}

		m_content.SetActive( false );
	}

	private void Update()
	{
		while( m_eventManager.HasEvent( eEvent.ClosePopups, GetInstanceID() ) )
		{
			m_eventManager.NextEvent( eEvent.ClosePopups, GetInstanceID() );

			if( m_content.activeSelf )
			{
				Close();
			}
		}
	}

	private void Open()
	{
		m_content.SetActive( true );
		m_selected = null;
		SetMode( Mode.Unit );
	}

	private void Close()
	{
		// Back to unit mode, so the few pooled hero models go back to their pool.
		SetMode( Mode.Unit );
		m_content.SetActive( false );
	}

	private void SetMode( Mode in_mode )
	{
		m_mode = in_mode;

		foreach( uiUnitHeroButton button in m_classButtons )
		{
			button.SetMode( m_mode );
			button.SetInactive();
		}

		// The picked class stays picked if the player owns it in this mode too.
		if( m_selected != null && m_user.UnitToLevel( m_selected.m_class, m_mode == Mode.Hero ) > 0 )
		{
			m_selected.ForceClick();
		}
		else
		{
			m_selected = null;
		}
		UpdateDetails();
	}

	private void ClassClicked( uiUnitHeroButton in_button )
	{
		foreach( uiUnitHeroButton button in m_classButtons )
		{
			if( button != in_button )
			{
				button.SetInactive();
			}
		}

		m_selected = in_button;
		UpdateDetails();
	}

	private void UpdateDetails()
	{
		m_details.SetActive( m_selected != null );
		if( m_selected == null )
		{
			return;
		}

		UnitClass c = m_selected.m_class;
		bool hero = m_mode == Mode.Hero;
		int level = m_user.UnitToLevel( c, hero );
		int maxLevel = UnitManager.Instance.MaxLevel;

		Stats maxStats = UnitManager.GetStats( c, maxLevel, 3, UnitControl.Player, hero );
		Stats curStats = UnitManager.GetStats( c, level, 3, UnitControl.Player, hero );
		Stats nextStats = UnitManager.GetStats( c, Mathf.Min( level + 1, maxLevel ), 3, UnitControl.Player, hero );
		foreach( uiUnitAttributeBar bar in m_attributeBars )
		{
			bar.UpdateBarValues( maxStats, curStats, nextStats, hero );
		}

		m_nameText.text = hero ? c.AsHeroNameString() : c.AsString();
		m_levelText.text = string.Format( LocalisationManager.Instance.GetString( "ui_unit_level" ), level );

		// Nothing left to buy at the max level; too little gold greys the button out.
		m_upgradeButton.gameObject.SetActive( level < maxLevel );
		int price = UnitManager.LevelToUpgrade( level, false );
		m_upgradeButton.m_btnText.text = price.ToString( "#,##0" );
		if( m_user.m_gold < price )
		{
			m_upgradeButton.DisableGreyOut();
		}
		else
		{
			m_upgradeButton.Enable();
		}
	}

	private void UpgradeClicked()
	{
		UnitClass c = m_selected.m_class;
		bool hero = m_mode == Mode.Hero;
		int price = UnitManager.LevelToUpgrade( m_user.UnitToLevel( c, hero ), false );
		GameLogger.LogPurchaseEvent( "Upgrade: " + ( hero ? c.AsHeroNameString() : c.AsString() ), "Gold spent", price, string.Empty );
		m_user.m_gold -= price;
		m_user.LevelupClass( c, hero );
		// A purchase is saved even when the login's save has used up the map's allowance.
		m_user.ForceSave();

		m_selected.UpdateUnitVisuals( hero );
		UpdateDetails();
	}
}
