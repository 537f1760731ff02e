/// <summary>
/// Serialized level goal: what to do (action), to what (object and its type), how much (aim, as a
/// number or percent) and optionally how fast (time).
/// </summary>
[System.Serializable]
public class Objective
{
    public enum GameCondition
    {
            Finish,
            Win,
            Lose,
    }

    public enum Objects
    {
            None = -1,
            All = 0,
            Class_Swordman,
            Class_Archer,
            Class_Heavy,
            Class_Thrower,
            Class_Lancer,
            Class_Infantry,
            Spell_Fire,
            Spell_Meteor,
            Spell_Freeze,
            Spell_Skeletons,
            Spell_Whirlwind,
            Spell_Lightning,
            Spell_Blackhole,
            Spell_Gravity,
            Spell_Snowball,
            Spell_Winds,
            Spell_Firerain,
            Spell_Chainlightning,
            Gem_Blue,
            Gem_Red,
            Gem_Yellow,
            Gem_Green,
            Gem_Purple,
            Gem_Orange,
            Gem_Time,
            Gem_Rock,
            Gem_Rainbow,
            Gem_Frozen,
            Gem_Goo,
            Gem_Buff,
            Gem_Coin,
            Gem_Medallion,
            Gem_Bomb
    }

    public enum ObjectType
    {
            Unit,
            Hero
    }

    public enum Action
    {
            None = -1,
            Spawn,
            Kill,
            ChainKill,
            BreakGem,
            Survive,
            Goldrush,
            UseSpell,
            Combo4,
            Combo5
    }

    public enum ValueType
    {
            Percent,
            Number
    }

    public Objective.GameCondition m_condition;
    public Objective.Action m_action;
    public int m_value;
    public float m_time;
    public float m_startTime;
    public int m_aim;
    public ValueType m_aimType;
    public Objects m_object;
    public ObjectType m_objectType;
    public bool m_complete;

    public string GetString(int nodeID, int objID)
    {
        LocalisationManager loc = LocalisationManager.Instance;

        string objective = string.Empty;

        string amountString = m_aim.ToString();

        // Only 25, 50, 75 and 100 percent get a localised word such as "half"; any other percent
        // keeps the bare number, e.g. 30 stays "30".
        if (m_aimType == ValueType.Percent)
        {
            switch(m_aim)
            {
                case 25:
                    amountString = loc.GetString("Objective_quater");
                    break;
                case 50:
                    amountString = loc.GetString("Objective_half");
                    break;
                case 75:
                    amountString = loc.GetString("Objective_3quater");
                    break;
                case 100:
                    amountString = loc.GetString("Objective_full");
                    break;
            }
        }

        switch(m_action)
        {
            case Action.UseSpell:
                // The spell name is looked up through ObjToLocalString, so an object outside the
                // mapped spells falls back to its default key.
                objective = string.Format(loc.GetString("Objective_cast"), loc.GetString(ObjToLocalString(m_object)));
                if (m_aim > 1)
                {
                    string num = loc.GetString("Objective_cast_mult");
                    // The count is read as the key "Objective_" plus the aim, e.g. an aim of 3
                    // reads "Objective_3", so every multi-cast aim needs such a key in the
                    // localisation data.
                    num = string.Format(num, loc.GetString("Objective_" + m_aim));
                    objective = objective + " " + num;
                }

                break;
            case Action.Goldrush:
                objective = loc.GetString("Objective_goldrush");
                break;
            case Action.Combo4:
                if (m_aim > 1)
                {
                    objective = string.Format(loc.GetString("Objective_match4_mult"), m_aim);
                }
                else
                {
                    objective = loc.GetString("Objective_match4");
                }
                break;
            case Action.Combo5:
                if (m_aim > 1)
                {
                    objective = string.Format(loc.GetString("Objective_match5_mult"), m_aim);
                }
                else
                {
                    objective = loc.GetString("Objective_match5");
                }
                break;
            case Action.Kill:
                // Hero kills take a fixed text and ignore both the aim and the object.
                if(m_objectType == ObjectType.Hero)
                {
                    objective = loc.GetString("Objective_killhero");
                }
                else if(m_aim > 1)
                {
                    // Appending "p" to the name key picks its plural form, e.g. "ui_archer_namep";
                    // each key used this way needs that plural entry.
                    objective = string.Format(loc.GetString("Objective_kill"), m_aim, loc.GetString(ObjToLocalString(m_object)+"p"));
                }
                else
                {
                    objective = string.Format(loc.GetString("Objective_killa"), loc.GetString(ObjToLocalString(m_object)));
                }
                break;
            case Action.Spawn:
                // Spawning a hero only reads as "win with" when the condition is Win; a hero spawn
                // with any other condition falls through to the generic spawn texts.
                if(m_objectType == ObjectType.Hero && m_condition == GameCondition.Win)
                {
                    objective = string.Format(loc.GetString("Objective_winwith"), loc.GetString(ObjToLocalString(m_object)));                   
                } 
                else if(m_object == Objects.All)
                {
                    // Spawning All shows the raw aim, not the percent wording in amountString.
                    objective = string.Format(loc.GetString("Objective_spawnall"), m_aim);
                }
                else
                {
                    // amountString is used here, so a percent aim such as 50 reads as the
                    // localised "half".
                    objective = string.Format(loc.GetString("Objective_spawn"), amountString, loc.GetString(ObjToLocalString(m_object)+"p"));
                }
                break;
            case Action.Survive:
                // The plural name is used only for more than one unit of a named class; All always
                // takes the singular key "Objective_allunits".
                if (m_aim > 1 && m_object != Objects.All)
                {
                    objective = string.Format(loc.GetString("Objective_survive"), amountString, loc.GetString(ObjToLocalString(m_object)+"p"));
                }
                else
                {
                    objective = string.Format(loc.GetString("Objective_survive"), amountString, loc.GetString(ObjToLocalString(m_object)));
                }
                break;
            //break gems -  % crystals
            case Action.BreakGem:
                // Objects not listed here, such as units or spells, leave the text empty for a
                // break goal, and only the time suffix can follow.
                switch(m_object)
                {
                    case Objects.Gem_Rock:
                    case Objects.Gem_Rainbow:
                    case Objects.Gem_Frozen:
                    case Objects.Gem_Goo:
                    case Objects.Gem_Coin:
                    case Objects.Gem_Medallion:
                    case Objects.Gem_Bomb:
                        // ObjToLocalString has no branch for Rainbow, Coin, Medallion or Bomb, so
                        // these get its default key and log a warning.
                        objective = string.Format(loc.GetString("Objective_breakgem_special"), m_aim, loc.GetString(ObjToLocalString(m_object)));
                        break;
                    case Objects.Gem_Blue:
                    case Objects.Gem_Red:
                    case Objects.Gem_Yellow:
                    case Objects.Gem_Green:
                    case Objects.Gem_Purple:
                    case Objects.Gem_Orange:
                        objective = string.Format(loc.GetString("Objective_breakgem"), m_aim, loc.GetString(ObjToLocalString(m_object)));
                        objective = objective + " " + loc.GetString("Objective_crystals");
                        break;
                    // Time and buff gems are worded as collected, not broken, with a separate text
                    // for more than one.
                    case Objects.Gem_Time:
                    case Objects.Gem_Buff:
                        if(m_aim > 1)
                        {
                            objective = string.Format(loc.GetString("Objective_collect_mult"),m_aim, loc.GetString(ObjToLocalString(m_object)));
                        }
                        else
                        {
                            objective = string.Format(loc.GetString("Objective_collect"),m_aim, loc.GetString(ObjToLocalString(m_object)));
                        }
                        break;
                    case Objects.All:
                        // An empty name is passed for All so the same format reads as gems of any
                        // colour.
                        objective = string.Format(loc.GetString("Objective_breakgem"), m_aim, string.Empty);
                        objective = objective + " " + loc.GetString("Objective_crystals");
                        break;
                }
                break;
        }

        // Any nonzero time adds a "within" suffix, while GetFormattedString adds it only for a
        // positive time.
        if (m_time != 0f)
        {
            string extra = string.Format(loc.GetString("Objective_within"), m_time);
            objective = objective + " " + extra;
        }
        return objective;
    }

    /// <summary>
    /// Maps an object to a localisation key; unit classes have separate keys for heroes and plain
    /// units.
    /// </summary>
    private string ObjToLocalString(Objects objective)
    {
        switch(objective)
        {
            // All maps to "Objective_allunits" whatever the action, including gem goals that reach
            // here.
            case Objects.All:
                return "Objective_allunits";
            case Objects.Class_Archer:
                if(m_objectType == ObjectType.Hero)
                {
                    return "ui_archerhero_name";
                } else
                {
                    return "ui_archer_name";
                }
            case Objects.Class_Heavy:
                if(m_objectType == ObjectType.Hero)
                {
                    return "ui_heavyhero_name";
                } else
                {
                    return "ui_heavy_name";
                }
            case Objects.Class_Infantry:
                if(m_objectType == ObjectType.Hero)
                {
                    return "ui_infantryhero_name";
                } else
                {
                    return "ui_infantry_name";
                }
            case Objects.Class_Lancer:
                if(m_objectType == ObjectType.Hero)
                {
                    return "ui_lancerhero_name";
                } else
                {
                    return "ui_lancer_name";
                }
            case Objects.Class_Swordman:
                if(m_objectType == ObjectType.Hero)
                {
                    return "ui_swordmanhero_name";
                } else
                {
                    return "ui_swordman_name";
                }
            case Objects.Class_Thrower:
                if(m_objectType == ObjectType.Hero)
                {
                    return "ui_throwerhero_name";
                } else
                {
                    return "ui_thrower_name";
                }
            case Objects.Gem_Rock:
                return "Objective_rock";
            case Objects.Gem_Goo:
                return "Objective_goo";
            case Objects.Gem_Frozen:
                return "Objective_ice";
            case Objects.Gem_Time:
                return "Objective_time";
            case Objects.Gem_Buff:
                return "Objective_buff";
            //colours
            case Objects.Gem_Yellow:
                return "Objective_yellow";
            case Objects.Gem_Red:
                return "Objective_red";
            case Objects.Gem_Purple:
                return "Objective_purple";
            case Objects.Gem_Orange:
                return "Objective_orange";
            case Objects.Gem_Green:
                return "Objective_green";
            case Objects.Gem_Blue:
                return "Objective_blue";
            //Spells
            case Objects.Spell_Fire:    
                // Spell keys follow the game's spell numbering, not the order of the enum, e.g.
                // Lightning maps to 6 and Blackhole to 7.
                return "ui_spell_1_name";
            case Objects.Spell_Freeze:
                return "ui_spell_3_name";
            case Objects.Spell_Lightning:
                return "ui_spell_6_name";
            case Objects.Spell_Meteor:
                return "ui_spell_2_name";
            case Objects.Spell_Skeletons:
                return "ui_spell_4_name";
            case Objects.Spell_Whirlwind:
                return "ui_spell_5_name";
            case Objects.Spell_Chainlightning:
                return "ui_spell_12_name";
            case Objects.Spell_Blackhole:
                return "ui_spell_7_name";
            case Objects.Spell_Firerain:
                return "ui_spell_11_name";
            case Objects.Spell_Gravity:
                return "ui_spell_8_name";
            case Objects.Spell_Snowball:
                return "ui_spell_9_name";
            case Objects.Spell_Winds:
                return "ui_spell_10_name";
            // Unmapped objects, such as Rainbow, Coin, Medallion, Bomb and None, log a warning and
            // fall back to the Fire spell name so the caller still gets a usable key.
            default:
                TDebug.LogWarning("Cannot find Instance Type for Object: " + objective);
                return "ui_spell_1_name";
        }
    }

    /// <summary>
    /// Returns a noun with a leading space, e.g. " units", ready to append; it is empty for a type
    /// other than Unit or Hero.
    /// </summary>
    private string ObjectTypeString(bool plural)
    {
        string text = string.Empty;
        if (m_objectType == ObjectType.Unit)
        {
            text = " unit";
            if (plural)
            {
                text += "s";
            }
        }
        else if (m_objectType == ObjectType.Hero)
        {
            text = " hero";
            if (plural)
            {
                text += "s";
            }
        }
        return text;
    }

    /// <summary>
    /// Builds English fallback text such as "Kill 3 Archers within 30 Seconds." with no
    /// localisation lookup.
    /// </summary>
    private string GetFormattedString()
    {
        bool plural = false;
        string text = string.Empty;
        string text2 = string.Empty;
        string text3 = string.Empty;
        string text4 = string.Empty;
        string text5 = m_aim.ToString();
        // Plural means an aim of two or more; an aim of 0 or 1 reads singular.
        if (m_aim >= 2)
        {
            plural = true;
        }
        if (m_aimType == ValueType.Percent)
        {
            // A percent aim reads "50% of"; the object name follows after a space.
            text4 = "% of";
        }
        switch (m_action)
        {
            case Action.Spawn:
                text = "Create";
                text2 = ObjectTypeString(plural);
                break;
            case Action.Kill:
                text = "Kill";
                text2 = ObjectTypeString(plural);
                break;
            case Action.ChainKill:
                text = "Combo kill";
                text2 = ObjectTypeString(plural);
                break;
            case Action.BreakGem:
                text = "Break";
                break;
            case Action.Survive:
                text = "Have";
                text2 = ObjectTypeString(plural);
                text2 += " survive the battle";
                break;
            case Action.Goldrush:
                text = "Get a Goldrush";
                // The count is cleared because a goldrush has no amount.
                text5 = string.Empty;
                break;
            case Action.UseSpell:
                text = "Cast ";
                if (plural)
                {
                    text2 = " spells";
                }
                else
                {
                    text2 = " spell";
                }
                break;
            case Action.Combo4:
                text = "Make a 4 combo";
                break;
            case Action.Combo5:
                text = "Make a 5 combo";
                break;
        }
        // Objects not listed here, such as Coin, Medallion, Bomb, Time and Buff, leave the name
        // empty.
        switch (m_object)
        {
            case Objects.Gem_Red:
                if (plural)
                {
                    text3 = "Red Gems";
                }
                else
                {
                    text3 = "Red Gem";
                }
                break;
            case Objects.Gem_Green:
                if (plural)
                {
                    text3 = "Green Gems";
                }
                else
                {
                    text3 = "Green Gem";
                }
                break;
            case Objects.Gem_Blue:
                if (plural)
                {
                    text3 = "Blue Gems";
                }
                else
                {
                    text3 = "Blue Gem";
                }
                break;
            case Objects.Gem_Yellow:
                if (plural)
                {
                    text3 = "Yellow Gems";
                }
                else
                {
                    text3 = "Yellow Gem";
                }
                break;
            case Objects.Gem_Purple:
                if (plural)
                {
                    text3 = "Purple Gems";
                }
                else
                {
                    text3 = "Purple Gem";
                }
                break;
            case Objects.Gem_Orange:
                if (plural)
                {
                    text3 = "Orange Gems";
                }
                else
                {
                    text3 = "Orange Gem";
                }
                break;
            case Objects.Gem_Frozen:
                if (plural)
                {
                    text3 = "Frozen Gems";
                }
                else
                {
                    text3 = "Frozen Gem";
                }
                break;
            case Objects.Gem_Goo:
                if (plural)
                {
                    text3 = "Goo Gems";
                }
                else
                {
                    text3 = "Goo Gem";
                }
                break;
            case Objects.Gem_Rock:
                if (plural)
                {
                    text3 = "Rock Gems";
                }
                else
                {
                    text3 = "Rock Gem";
                }
                break;
            case Objects.Gem_Rainbow:
                if (plural)
                {
                    text3 = "Rainbow Gems";
                }
                else
                {
                    text3 = "Rainbow Gem";
                }
                break;
            case Objects.Class_Swordman:
                if (plural)
                {
                    text3 = "Swordmen";
                }
                else
                {
                    text3 = "Swordman";
                }
                break;
            case Objects.Class_Thrower:
                if (plural)
                {
                    text3 = "Throwers";
                }
                else
                {
                    text3 = "Thrower";
                }
                break;
            case Objects.Class_Lancer:
                if (plural)
                {
                    text3 = "Spearmen";
                }
                else
                {
                    text3 = "Spearman";
                }
                break;
            case Objects.Class_Infantry:
                if (plural)
                {
                    text3 = "Infantries";
                }
                else
                {
                    text3 = "Infantry";
                }
                break;
            case Objects.Class_Heavy:
                if (plural)
                {
                    text3 = "Heavies";
                }
                else
                {
                    text3 = "Heavy";
                }
                break;
            case Objects.Class_Archer:
                if (plural)
                {
                    text3 = "Archers";
                }
                else
                {
                    text3 = "Archer";
                }
                break;
            case Objects.Spell_Blackhole:
                text3 = "Blackhole";
                break;
            case Objects.Spell_Chainlightning:
                text3 = "Chainlightning";
                break;
            case Objects.Spell_Fire:
                text3 = "Fire";
                break;
            case Objects.Spell_Firerain:
                text3 = "Fire Rain";
                break;
            case Objects.Spell_Freeze:
                text3 = "Freeze";
                break;
            case Objects.Spell_Gravity:
                text3 = "Gravity";
                break;
            case Objects.Spell_Lightning:
                text3 = "Lightning";
                break;
            case Objects.Spell_Meteor:
                text3 = "Meteor";
                break;
            case Objects.Spell_Skeletons:
                text3 = "Skeleton";
                break;
            case Objects.Spell_Snowball:
                text3 = "Snowball";
                break;
            case Objects.Spell_Whirlwind:
                text3 = "Whirlwind";
                break;
            case Objects.Spell_Winds:
                text3 = "Gale force wind";
                break;
            case Objects.All:
                // Goldrush with All gets no name, so its text is just "Get a Goldrush".
                if (m_action != Action.Goldrush)
                {
                    if (plural)
                    {
                        text3 = "Any";
                    }
                    else
                    {
                        text3 = "Any";
                    }
                }
                break;
        }
        // Parts are joined with single spaces, so an empty part leaves a double space, e.g. "Get a
        // Goldrush  ." from empty count and name.
        string text6 = text + " " + text5 + text4 + " " + text3 + text2;
        if (m_time > 0f)
        {
            string str = text6;
            text6 = str + " within " + m_time + " Seconds";
        }
        text6 += ".";
        return text6;
    }
    /// <summary>
    /// Returns an Icon
    /// </summary>
    public string GetIcon()
    {
        string sprite = string.Empty;

        switch(m_action)
        {
            case Objective.Action.Spawn:
            case Objective.Action.Kill:
            case Objective.Action.ChainKill:
            case Objective.Action.Survive:
                // Any type other than Unit gets the hero tab icon.
                if(m_objectType == Objective.ObjectType.Unit)
                {
                    sprite = "Sign_TabArmy";
                } else
                {
                    sprite = "Sign_TabHero";
                }
                break;
            case Objective.Action.BreakGem:
            case Objective.Action.Combo4:
            case Objective.Action.Combo5:
                sprite = "Sign_Gems";
                break;
            case Objective.Action.UseSpell:
                sprite = "Sign_TabSpell";
                break;
            case Objective.Action.Goldrush:
                sprite = "Sign_GoldRush";
                break;
        }
        return sprite;
    }
}
