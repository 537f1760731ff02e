/*
 * Builds the unit inspect screen under its own UnitInspect root. Its opening button is placed on
 * the ScreenMap root, which must already be in s_roots. The class picker buttons are made in
 * PickerClasses order. One attribute bar is made for each Attribute value below Attribute.Count.
 * Both sets are stored in arrays on UnitInspectManager, indexed the same way as their source.
 * AttributeValueBar gives each bar a current and a next value bar built alike.
 */
using UnityEngine;
using Briteto;

// The unit inspect screen: opened by the map's units button; a picker button per player class, the
// Unit/Hero switch, the picked class's attribute bars, level and upgrade button (its price as text).
public static partial class Scene
{
	static void BuildUnitInspect()
	{
		UnitInspectManager ui = Root( "UnitInspect" ).AddComponent<UnitInspectManager>();
		// The Units button is parented to the map's root found by name, so the map has to be built
		// before this method runs.
		ui.m_mapButton = Button( s_roots.Find( r => r.name == "ScreenMap" ).transform, "Button_Units", "Units" );
		ui.m_content = Make( "Content", ui.transform );
		Transform t = ui.m_content.transform;
		ui.m_backButton = Button( t, "Button_Back", "Back" );
		ui.m_unitModeButton = Button( t, "Button_Unit", "Unit" );
		ui.m_heroModeButton = Button( t, "Button_Hero", "Hero" );

		Transform classes = Make( "Classes", t ).transform;
		ui.m_classButtons = new uiUnitHeroButton[PickerClasses.Length];
		for( int i = 0; i < PickerClasses.Length; i++ )
		{
			// Button i carries PickerClasses[i]. This keeps m_classButtons in the same order as
			// the prebattle class picker, which uses the same array.
			uiUnitHeroButton b = Button<uiUnitHeroButton>( classes, "Class_" + PickerClasses[i] );
			b.m_class = PickerClasses[i];
			b.m_atlasName = "UnitTray";
			b.m_unitHolder = Make( "UnitHolder", b.transform ).transform;
			ui.m_classButtons[i] = b;
		}

		ui.m_details = Make( "Details", t );
		Transform d = ui.m_details.transform;
		ui.m_nameText = Shadow( d, "Name" );
		ui.m_levelText = Text( d, "Level" );
		// The array length is Count's integer value. Each index i is cast back to Attribute, so
		// bar i is named "Bar_" plus the name of attribute i and holds that attribute.
		ui.m_attributeBars = new uiUnitAttributeBar[(int)Attribute.Count];
		for( int i = 0; i < ui.m_attributeBars.Length; i++ )
		{
			uiUnitAttributeBar bar = Child<uiUnitAttributeBar>( d, "Bar_" + (Attribute)i );
			bar.m_attribute = (Attribute)i;
			Sprite( bar.transform, "Icon", "IconAttribute_" + (Attribute)i );
			bar.m_currentValueBar = AttributeValueBar( bar.transform, "Current" );
			bar.m_nextValueBar = AttributeValueBar( bar.transform, "Next" );
			bar.m_particlesDepthMask = Child<ValueBarDepthMask>( bar.transform, "ParticlesMask" );
			// The depth mask's m_mask is a child object of the mask itself.
			bar.m_particlesDepthMask.m_mask = Make( "Mask", bar.m_particlesDepthMask.transform ).transform;
			bar.m_increaseArrow = Sprite( bar.transform, "IncreaseArrow", "Icon_Arrow" ).gameObject;
			bar.m_dropShadowText = Shadow( bar.transform, "Value" );
			ui.m_attributeBars[i] = bar;
		}
		// The upgrade button starts with an empty label, with only a coin icon beside it.
		ui.m_upgradeButton = Button( d, "Button_Upgrade", "" );
		Sprite( ui.m_upgradeButton.transform, "Icon", "Icon_Coin" );
	}

	// An attribute bar's value bar: a sliced fill sprite sized to the value.
	static ValueBar AttributeValueBar( Transform parent, string name )
	{
		ValueBar bar = Child<ValueBar>( parent, name );
		bar.m_fillSpeed = 0f;
		bar.m_slicedSpriteValue = Make( "Fill", bar.transform, typeof( MeshRenderer ) ).AddComponent<tk2dSlicedSprite>();
		// Every value bar's fill is made at a fixed 200 by 20 size.
		bar.m_slicedSpriteValue.dimensions = new Vector2( 200f, 20f );
		return bar;
	}
}
