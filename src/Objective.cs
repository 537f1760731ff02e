/// <summary>
/// Describes one level objective as serializable data and turns it into display text and an icon.
/// The fields give the condition, action, target object and object type, aim amount and aim type,
/// time limit and a completion flag. GetString builds a localised sentence by choosing localisation
/// keys from these fields, using ObjToLocalString to turn m_object into a name key.
/// GetFormattedString builds a fixed English sentence from the same fields, with ObjectTypeString
/// supplying the unit or hero noun. GetIcon picks a sprite name from the action. None of the
/// methods write to the fields, so every result depends only on how the fields were set beforehand.
/// </summary>
[System.Serializable]
public class Objective
{
    /// <summary>
    /// GetString tests only Win from this enum, and only to choose the hero 'win with' sentence for
    /// a Spawn objective.
    /// </summary>
    public enum GameCondition
    {
            Finish,
            Win,
            Lose,
    }

    /// <summary>
    /// None is -1 and All is 0, so the named members count up from 1 (Class_Swordman 1, Spell_Fire
    /// 7, Gem_Blue 19). Unity stores enum fields by these numbers, so inserting or reordering
    /// members changes what already-saved objectives point to.
    /// </summary>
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

    /// <summary>
    /// Switches between regular-unit and hero wording in several places: hero name keys in
    /// ObjToLocalString, the hero kill and win-with sentences in GetString, the noun in
    /// ObjectTypeString and the icon in GetIcon.
    /// </summary>
    public enum ObjectType
    {
            Unit,
            Hero
    }

    /// <summary>
    /// ChainKill has a case only in GetFormattedString and GetIcon. In GetString it and None match
    /// no case, so the text there is empty apart from any time clause.
    /// </summary>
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

    /// <summary>
    /// Percent makes m_aim a percentage. GetString turns 25, 50, 75 and 100 into fraction words,
    /// and GetFormattedString prints the number followed by '% of'.
    /// </summary>
    public enum ValueType
    {
            Percent,
            Number
    }

    public Objective.GameCondition m_condition;
    public Objective.Action m_action;
    public int m_value;
    /// <summary>
    /// Time limit that adds a 'within' clause. GetString adds it for any non-zero value, while
    /// GetFormattedString adds it only for positive ones and prints it as seconds.
    /// </summary>
    public float m_time;
    public float m_startTime;
    /// <summary>
    /// Target amount, read as a count or a percentage depending on m_aimType. In GetString, values
    /// above 1 select the plural or multiple-count wording, while GetFormattedString treats 2 and
    /// up as plural.
    /// </summary>
    public int m_aim;
    public ValueType m_aimType;
    /// <summary>
    /// What the action targets. All means no specific object, and each builder gives it its own
    /// wording.
    /// </summary>
    public Objects m_object;
    public ObjectType m_objectType;
    public bool m_complete;

    /// <summary>
    /// Builds the player-facing sentence in two steps. First, a key chosen by action and object is
    /// formatted with the aim and the looked-up object name; then the time clause is appended.
    /// Format arguments are positional, so each localised template must use {0} and {1} in the
    /// order they are passed here.
    /// </summary>
    public string GetString(int nodeID, int objID)
    {
        LocalisationManager loc = LocalisationManager.Instance;

        string objective = string.Empty;

        // Used only by the Spawn per-object and Survive sentences; the other actions pass m_aim
        // itself. A percentage other than the four handled ones, e.g. 30, stays as the digits
        // '30'.
        string amountString = m_aim.ToString();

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
                // When m_aim is above 1, the count is looked up as the key 'Objective_' plus the
                // number, e.g. 3 gives 'Objective_3'. Every count used therefore needs its own
                // entry in the localisation table.
                objective = string.Format(loc.GetString("Objective_cast"), loc.GetString(ObjToLocalString(m_object)));
                if (m_aim > 1)
                {
                    string castCount = loc.GetString("Objective_cast_mult");
                    castCount = string.Format(castCount, loc.GetString("Objective_" + m_aim));
                    objective = objective + " " + castCount;
                }

                break;
            case Action.Goldrush:
                objective = loc.GetString("Objective_goldrush");
                break;
            case Action.Combo4:
                if (m_aim > 1)
                {
                    // Combo objectives have no object, so only the count, passed as an int, fills
                    // the template.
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
                // The hero test comes first, so a hero kill objective uses one fixed sentence
                // regardless of m_aim or m_object.
                if(m_objectType == ObjectType.Hero)
                {
                    objective = loc.GetString("Objective_killhero");
                }
                else if(m_aim > 1)
                {
                    // The plural name is the singular key with 'p' appended, e.g. 'ui_archer_name'
                    // becomes 'ui_archer_namep', so each plural needs that extra key.
                    objective = string.Format(loc.GetString("Objective_kill"), m_aim, loc.GetString(ObjToLocalString(m_object)+"p"));
                }
                else
                {
                    objective = string.Format(loc.GetString("Objective_killa"), loc.GetString(ObjToLocalString(m_object)));
                }
                break;
            case Action.Spawn:
                // Only a hero objective with the Win condition uses the win-with sentence. A hero
                // Spawn under Finish or Lose falls through to the next branches.
                if(m_objectType == ObjectType.Hero && m_condition == GameCondition.Win)
                {
                    objective = string.Format(loc.GetString("Objective_winwith"), loc.GetString(ObjToLocalString(m_object)));                   
                } 
                else if(m_object == Objects.All)
                {
                    // Passes m_aim, not amountString, so the percentage fraction words are not
                    // used here.
                    objective = string.Format(loc.GetString("Objective_spawnall"), m_aim);
                }
                else
                {
                    objective = string.Format(loc.GetString("Objective_spawn"), amountString, loc.GetString(ObjToLocalString(m_object)+"p"));
                }
                break;
            case Action.Survive:
                // With All, the singular key 'Objective_allunits' is used even for counts above 1.
                // Both branches share the 'Objective_survive' template and differ only in the name
                // key.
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
                // Special gems use one template. Coloured gems use another followed by the
                // crystals word. Time and Buff gems are phrased as collecting. Any other m_object,
                // such as a spell, leaves the text empty.
                switch(m_object)
                {
                    case Objects.Gem_Rock:
                    case Objects.Gem_Rainbow:
                    case Objects.Gem_Frozen:
                    case Objects.Gem_Goo:
                    case Objects.Gem_Coin:
                    case Objects.Gem_Medallion:
                    case Objects.Gem_Bomb:
                        objective = string.Format(loc.GetString("Objective_breakgem_special"), m_aim, loc.GetString(ObjToLocalString(m_object)));
                        break;
                    case Objects.Gem_Blue:
                    case Objects.Gem_Red:
                    case Objects.Gem_Yellow:
                    case Objects.Gem_Green:
                    case Objects.Gem_Purple:
                    case Objects.Gem_Orange:
                        objective = string.Format(loc.GetString("Objective_breakgem"), m_aim, loc.GetString(ObjToLocalString(m_object)));
                        // The crystals word is appended after formatting, so it comes after the
                        // whole formatted sentence rather than inside the template.
                        objective = objective + " " + loc.GetString("Objective_crystals");
                        break;
                    case Objects.Gem_Time:
                    case Objects.Gem_Buff:
                        if(m_aim > 1)
                        {
                            // Both Time and Buff templates receive the count and the name; the
                            // _mult key is chosen only for counts above 1.
                            objective = string.Format(loc.GetString("Objective_collect_mult"),m_aim, loc.GetString(ObjToLocalString(m_object)));
                        }
                        else
                        {
                            objective = string.Format(loc.GetString("Objective_collect"),m_aim, loc.GetString(ObjToLocalString(m_object)));
                        }
                        break;
                    case Objects.All:
                        // All passes an empty string as the name argument, reusing the
                        // coloured-gem template and crystals suffix without a colour.
                        objective = string.Format(loc.GetString("Objective_breakgem"), m_aim, string.Empty);
                        objective = objective + " " + loc.GetString("Objective_crystals");
                        break;
                }
                break;
        }

        if (m_time != 0f)
        {
            // m_time is passed as a float, so how it prints follows the template's format item and
            // the current culture.
            string extra = string.Format(loc.GetString("Objective_within"), m_time);
            objective = objective + " " + extra;
        }
        return objective;
    }

    /// <summary>
    /// Returns a localisation key, not text; callers look it up and may first append 'p' for the
    /// plural. Unit classes have a separate hero key chosen by m_objectType. Any value not listed,
    /// such as None, logs a warning and falls back to the Fire spell key, so a key is always
    /// returned.
    /// </summary>
    private string ObjToLocalString(Objects objective)
    {
        switch(objective)
        {
            case Objects.All:
                return "Objective_allunits";
            case Objects.Class_Archer:
                // Hero objectives get a distinct name key per class, e.g. Class_Archer with Hero
                // gives 'ui_archerhero_name'. The plural Spawn and Survive branches would extend
                // that to 'ui_archerhero_namep'.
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
                // Each key number is the spell's position in the Spell_ block of Objects, which is
                // its value minus 6. For example, Spell_Fire (7) gives 1 and Spell_Chainlightning
                // (18) gives 12. The cases are listed out of order but all follow that rule.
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
            default:
                TDebug.LogWarning("Cannot find Instance Type for Object: " + objective);
                return "ui_spell_1_name";
        }
    }

    /// <summary>
    /// Returns the noun with a leading space, e.g. ' units' for a plural Unit, because
    /// GetFormattedString appends it straight after the object name. It stays empty for any
    /// ObjectType other than the two checked.
    /// </summary>
    private string ObjectTypeString(bool plural)
    {
        string noun = string.Empty;
        if (m_objectType == ObjectType.Unit)
        {
            noun = " unit";
            if (plural)
            {
                noun += "s";
            }
        }
        else if (m_objectType == ObjectType.Hero)
        {
            noun = " hero";
            if (plural)
            {
                noun += "s";
            }
        }
        return noun;
    }

    /// <summary>
    /// Builds a fixed English sentence without localisation, treating m_aim of 2 or more as plural.
    /// Worked example: Kill, m_aim 3, Number, Class_Archer, Unit and no time give verb 'Kill',
    /// amount '3', name 'Archers' and suffix ' units', so the result is 'Kill 3 Archers units.'
    /// </summary>
    private string GetFormattedString()
    {
        bool plural = false;
        string verb = string.Empty;
        string suffix = string.Empty;
        string objectName = string.Empty;
        string percentOf = string.Empty;
        string amountString = m_aim.ToString();
        if (m_aim >= 2)
        {
            plural = true;
        }
        if (m_aimType == ValueType.Percent)
        {
            // Appended directly to the number, so Percent with m_aim 50 prints '50% of'.
            percentOf = "% of";
        }
        switch (m_action)
        {
            case Action.Spawn:
                verb = "Create";
                suffix = ObjectTypeString(plural);
                break;
            case Action.Kill:
                verb = "Kill";
                suffix = ObjectTypeString(plural);
                break;
            case Action.ChainKill:
                verb = "Combo kill";
                suffix = ObjectTypeString(plural);
                break;
            case Action.BreakGem:
                verb = "Break";
                break;
            case Action.Survive:
                verb = "Have";
                suffix = ObjectTypeString(plural);
                // Survive appends its tail after the noun, e.g. ' units survive the battle'.
                suffix += " survive the battle";
                break;
            case Action.Goldrush:
                verb = "Get a Goldrush";
                // Clearing the amount keeps the count out of the sentence, matching GetString,
                // which also ignores m_aim for a goldrush.
                amountString = string.Empty;
                break;
            case Action.UseSpell:
                verb = "Cast ";
                // UseSpell's suffix follows the same m_aim >= 2 plural rule as the unit nouns.
                if (plural)
                {
                    suffix = " spells";
                }
                else
                {
                    suffix = " spell";
                }
                break;
            case Action.Combo4:
                verb = "Make a 4 combo";
                break;
            case Action.Combo5:
                verb = "Make a 5 combo";
                break;
        }
        // Gem, class and spell names are hard-coded English. Gems and classes have plural forms;
        // spells never change. Objects with no case, such as Gem_Time or Gem_Buff, leave the name
        // empty.
        switch (m_object)
        {
            case Objects.Gem_Red:
                if (plural)
                {
                    objectName = "Red Gems";
                }
                else
                {
                    objectName = "Red Gem";
                }
                break;
            case Objects.Gem_Green:
                if (plural)
                {
                    objectName = "Green Gems";
                }
                else
                {
                    objectName = "Green Gem";
                }
                break;
            case Objects.Gem_Blue:
                if (plural)
                {
                    objectName = "Blue Gems";
                }
                else
                {
                    objectName = "Blue Gem";
                }
                break;
            case Objects.Gem_Yellow:
                if (plural)
                {
                    objectName = "Yellow Gems";
                }
                else
                {
                    objectName = "Yellow Gem";
                }
                break;
            case Objects.Gem_Purple:
                if (plural)
                {
                    objectName = "Purple Gems";
                }
                else
                {
                    objectName = "Purple Gem";
                }
                break;
            case Objects.Gem_Orange:
                if (plural)
                {
                    objectName = "Orange Gems";
                }
                else
                {
                    objectName = "Orange Gem";
                }
                break;
            case Objects.Gem_Frozen:
                if (plural)
                {
                    objectName = "Frozen Gems";
                }
                else
                {
                    objectName = "Frozen Gem";
                }
                break;
            case Objects.Gem_Goo:
                if (plural)
                {
                    objectName = "Goo Gems";
                }
                else
                {
                    objectName = "Goo Gem";
                }
                break;
            case Objects.Gem_Rock:
                if (plural)
                {
                    objectName = "Rock Gems";
                }
                else
                {
                    objectName = "Rock Gem";
                }
                break;
            case Objects.Gem_Rainbow:
                if (plural)
                {
                    objectName = "Rainbow Gems";
                }
                else
                {
                    objectName = "Rainbow Gem";
                }
                break;
            case Objects.Class_Swordman:
                if (plural)
                {
                    objectName = "Swordmen";
                }
                else
                {
                    objectName = "Swordman";
                }
                break;
            case Objects.Class_Thrower:
                if (plural)
                {
                    objectName = "Throwers";
                }
                else
                {
                    objectName = "Thrower";
                }
                break;
            case Objects.Class_Lancer:
                if (plural)
                {
                    objectName = "Spearmen";
                }
                else
                {
                    objectName = "Spearman";
                }
                break;
            case Objects.Class_Infantry:
                if (plural)
                {
                    objectName = "Infantries";
                }
                else
                {
                    objectName = "Infantry";
                }
                break;
            case Objects.Class_Heavy:
                if (plural)
                {
                    objectName = "Heavies";
                }
                else
                {
                    objectName = "Heavy";
                }
                break;
            case Objects.Class_Archer:
                if (plural)
                {
                    objectName = "Archers";
                }
                else
                {
                    objectName = "Archer";
                }
                break;
            case Objects.Spell_Blackhole:
                objectName = "Blackhole";
                break;
            case Objects.Spell_Chainlightning:
                objectName = "Chainlightning";
                break;
            case Objects.Spell_Fire:
                objectName = "Fire";
                break;
            case Objects.Spell_Firerain:
                objectName = "Fire Rain";
                break;
            case Objects.Spell_Freeze:
                objectName = "Freeze";
                break;
            case Objects.Spell_Gravity:
                objectName = "Gravity";
                break;
            case Objects.Spell_Lightning:
                objectName = "Lightning";
                break;
            case Objects.Spell_Meteor:
                objectName = "Meteor";
                break;
            case Objects.Spell_Skeletons:
                objectName = "Skeleton";
                break;
            case Objects.Spell_Snowball:
                objectName = "Snowball";
                break;
            case Objects.Spell_Whirlwind:
                objectName = "Whirlwind";
                break;
            case Objects.Spell_Winds:
                objectName = "Gale force wind";
                break;
            case Objects.All:
                // With Goldrush the name stays empty, so only the verb and any time clause remain.
                if (m_action != Action.Goldrush)
                {
                    if (plural)
                    {
                        objectName = "Any";
                    }
                    else
                    {
                        objectName = "Any";
                    }
                }
                break;
        }
        // Pieces join with single spaces. For example, Spawn, 50 Percent, Class_Heavy, Unit and 20
        // seconds give 'Create 50% of Heavies units within 20 Seconds.'
        string sentence = verb + " " + amountString + percentOf + " " + objectName + suffix;
        if (m_time > 0f)
        {
            sentence += " within " + m_time + " Seconds";
        }
        sentence += ".";
        return sentence;
    }
    /// <summary>
    /// Returns an Icon
    /// </summary>
    public string GetIcon()
    {
        string sprite = string.Empty;

        // The icon depends on the action, with unit-related actions also split by m_objectType;
        // None leaves the empty string.
        switch(m_action)
        {
            case Objective.Action.Spawn:
            case Objective.Action.Kill:
            case Objective.Action.ChainKill:
            case Objective.Action.Survive:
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
