using UnityEngine;

/// <summary>
/// The unit inspect panel: it shows a class either as a unit or as a hero
/// (uiUnitHeroButton switches between the two).
/// </summary>
public class UnitInspectManager : MonoBehaviour
{
	public enum Mode
	{
		Unit,
		Hero
	}
}
