using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A combat fragment: equipped on a hero, its effects act in battle (buffs, heals, status
/// effects, spawns ...) when their condition is met. It is read from one row of the fragment
/// sheet through Fragment's parsers:
///   0 longID, 1 name, 2 description, 3 colour, 4 cost, 5 id, 6 id of the fragment that unlocks it,
/// then ten cells per effect:
///   condition ("on kill"), condition data ("25%", "3s", "4r", "2"), attribute ("strength"),
///   data, then side ("good", "bad", "all") and class ("archer", "hero", "caster" ...) of the
///   caster, of the responder and of the receiver.
/// An effect whose condition cell is empty ends the list.
/// </summary>
[System.Serializable]
public class CombatFragment : Fragment
{
	private const int HEADER_CELLS = 7;
	private const int EFFECT_CELLS = 10;

	public CombatEffect[] effects = new CombatEffect[0];

	public CombatFragment(string[] row)
	{
		type = Type.Combat;

		longID = Cell(row, 0);
		name = Cell(row, 1);
		description = Cell(row, 2);
		LoadColor(Cell(row, 3));
		int.TryParse(Cell(row, 4), out cost);
		if (!int.TryParse(Cell(row, 5), out id))
			id = -1;
		if (!int.TryParse(Cell(row, 6), out requiredID))
			requiredID = -1;

		List<CombatEffect> effectList = new List<CombatEffect>();
		for (int start = HEADER_CELLS; start + EFFECT_CELLS <= row.Length; start += EFFECT_CELLS)
		{
			if (Cell(row, start) == string.Empty)
				break;

			effectList.Add(ReadEffect(row, start));
		}
		effects = effectList.ToArray();

		loaded = true;
	}

	private CombatEffect ReadEffect(string[] row, int start)
	{
		CombatEffect effect = new CombatEffect();

		effect.condition = GetCondition(Cell(row, start));
		effect.conditionData = Cell(row, start + 1);
		effect.InterpretData(effect.conditionData, out effect.conditionType, out effect.conditionInt, out effect.conditionFloat);

		effect.attribute = GetAttribute(Cell(row, start + 2));
		effect.data = Cell(row, start + 3);
		effect.InterpretData(effect.data, out effect.dataType, out effect.dataInt, out effect.dataFloat);

		effect.teamCaster = GetControl(Cell(row, start + 4));
		effect.caster = GetClass(Cell(row, start + 5), out effect.casterHero);
		effect.teamResponder = GetControl(Cell(row, start + 6));
		effect.responder = GetClass(Cell(row, start + 7), out effect.responderHero);
		effect.teamReciever = GetControl(Cell(row, start + 8));
		effect.reciever = GetClass(Cell(row, start + 9), out effect.recieverHero);

		return effect;
	}

	private static string Cell(string[] row, int index)
	{
		return (row != null && index < row.Length && row[index] != null) ? row[index].Trim() : string.Empty;
	}
}
