using UnityEngine;
using Briteto;

/// <summary>
/// The player's army loadout: the class each gem colour raises. The player picks it per gem on
/// the prebattle screen (uiGemButton); until the save is loaded a gem raises its own class
/// (Briteto.Extensions.AsClass, which the enemy army always uses). The save holds one digit per
/// gem colour, the class's value: "000000" is a new player's army, all of the first class.
/// </summary>
public class GemManager : MonoBehaviour
{
	public static GemManager Instance { get; private set; }

	private UnitClass[] m_gemClasses = new UnitClass[(int)GemType.Count];

	void Awake()
	{
		Instance = this;

		for (int i = 0; i < m_gemClasses.Length; i++)
			m_gemClasses[i] = ((GemType)i).AsClass();
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	/// <summary>
	/// The class a gem colour raises for the player; colours that raise no unit (rainbow ...) give
	/// None, as AsClass does.
	/// </summary>
	public UnitClass GemToClass(GemType gemType)
	{
		int gem = (int)gemType;
		if (gem >= 0 && gem < m_gemClasses.Length)
			return m_gemClasses[gem];

		return gemType.AsClass();
	}

	public void SetGemClass(GemType gemType, UnitClass unitClass)
	{
		int gem = (int)gemType;
		if (gem >= 0 && gem < m_gemClasses.Length)
			m_gemClasses[gem] = unitClass;
	}

	/// <summary>
	/// Reads the saved digits; a missing or non-digit character keeps the gem's class.
	/// </summary>
	public void LoadGems(string data)
	{
		for (int i = 0; i < m_gemClasses.Length; i++)
		{
			if (data != null && i < data.Length && char.IsDigit(data[i]))
				m_gemClasses[i] = (UnitClass)(data[i] - '0');
		}
	}

	public string SaveString()
	{
		string save = string.Empty;

		for (int i = 0; i < m_gemClasses.Length; i++)
			save += ((int)m_gemClasses[i]).ToString();

		return save;
	}
}
