/*
 * Static extension methods that turn the game's enums (directions, fragment attributes, gem types,
 * unit classes, spells, damage sources, game modifiers) into vectors, colours, sprite names, pool
 * names, localisation keys and prices. They also provide list helpers for units and gems and
 * recursive Transform hierarchy searches. Most mappings are pure switch statements with a fallback
 * for unlisted values, and several log a warning through TDebug before falling back. The three
 * unit-class name lookups share lazily built static string caches filled from
 * LocalisationManager.Instance on first use. The Play coroutine drives an Animator outside time
 * scale when its enumerator is run.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Linq;

namespace Briteto
{
    public static class Extensions
    {
        #region Direction

        /// <summary>
        /// Returns the eDirection opposite to this one
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static eDirection Opposite(this eDirection dir)
        {
            // Only the four cardinal directions have opposites; None and any other value map to
            // None.
            switch (dir)
            {
                case eDirection.Down:
                    return eDirection.Up;

                case eDirection.Up:
                    return eDirection.Down;

                case eDirection.Left:
                    return eDirection.Right;

                case eDirection.Right:
                    return eDirection.Left;

                default:
                    return eDirection.None;
            }
        }

        public static Vector3 AsVector(this eDirection dir)
        {
            // Up and Down use Unity's world y axis and Left and Right its x axis, so a direction
            // becomes a unit vector in the XY plane; unlisted values give Vector3.zero.
            switch (dir)
            {
                case eDirection.Down:
                    return Vector3.down;

                case eDirection.Up:
                    return Vector3.up;

                case eDirection.Left:
                    return Vector3.left;

                case eDirection.Right:
                    return Vector3.right;

                default:
                    return Vector3.zero;
            }
        }

        /// <summary>
        /// Returns the axis this direction lies on
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public static eAxis AsAxis(this eDirection dir)
        {
            // Up and Down share the vertical axis and Left and Right the horizontal one, so a
            // direction and its Opposite always give the same axis.
            switch (dir)
            {
                case eDirection.Down:
                    return eAxis.Vertical;

                case eDirection.Up:
                    return eAxis.Vertical;

                case eDirection.Left:
                    return eAxis.Horizontal;

                case eDirection.Right:
                    return eAxis.Horizontal;

                default:
                    return eAxis.None;
            }
        }

        #endregion Direction

        #region Fragments

        /// <summary>
        /// Maps a fragment attribute to the name of its icon sprite. Regenerate uses the Heal icon
        /// and Speed uses the MoveSpeed icon, so the sprite names do not always match the enum
        /// names. Any attribute not listed is logged and gives an empty string, which callers must
        /// handle.
        /// </summary>
        public static string AsSprite(this Fragment.Attribute att)
        {
            switch (att)
            {
                case Fragment.Attribute.AttackSpeed:
                    return "IconAttribute_AttackSpeed";
                case Fragment.Attribute.Burn:
                    return "IconAttribute_Burn";
                case Fragment.Attribute.DropGold:
                    return "IconAttribute_Gold";
                case Fragment.Attribute.Explosion:
                    return "IconAttribute_Explosion";
                case Fragment.Attribute.Fear:
                    return "IconAttribute_Fear";
                case Fragment.Attribute.Freeze:
                    return "IconAttribute_Freeze";
                case Fragment.Attribute.Zap:
                    return "IconAttribute_Zap";
                case Fragment.Attribute.Health:
                    return "IconAttribute_Health";
                case Fragment.Attribute.Rage:
                    return "IconAttribute_Rage";
                case Fragment.Attribute.Range:
                    return "IconAttribute_Range";
                case Fragment.Attribute.Regenerate:
                    return "IconAttribute_Heal";
                case Fragment.Attribute.Retreat:
                    return "IconAttribute_Retreat";
                case Fragment.Attribute.Spawn:
                    return "IconAttribute_Spawn";
                case Fragment.Attribute.Speed:
                    return "IconAttribute_MoveSpeed";
                case Fragment.Attribute.Strength:
                    return "IconAttribute_Strength";
                case Fragment.Attribute.Transform:
                    return "IconAttribute_Transform";
                default:
                    TDebug.Log("Do not have icon for attribute: "+att);
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only DropGold has a sound event; every other attribute returns an empty string, so
        /// callers should treat empty as "play nothing".
        /// </summary>
        public static string AsSoundEventName(this Fragment.Attribute att) 
        {
            string soundEvent = string.Empty;
            switch (att) {
                case Fragment.Attribute.DropGold: soundEvent = "SFX/Coins/SmallExplosion"; break;
            }
            return soundEvent;
        }

        #endregion

        #region BattleGem

        /// <summary>
        /// Scans the gems in order and returns the type of the first one that is not Rainbow, so
        /// Rainbow gems take the type of the others. For example, [Rainbow, Blue, Red] gives Blue.
        /// An empty array or an all-Rainbow array gives Rainbow.
        /// </summary>
        public static GemType AsGemType(this BattleGem[] gemArray)
        {
            for (int i = 0; i < gemArray.Length; i++)
            {
                if (gemArray[i].m_gemType != GemType.Rainbow)
                {
                    return gemArray[i].m_gemType;
                }
            }

            return GemType.Rainbow;
        }


        /// <summary>
        /// Maps the six coloured gem types to the six player unit classes; Rainbow, Destructible
        /// and any other value give UnitClass.None.
        /// </summary>
        public static UnitClass AsClass(this GemType gemType)
        {
            switch (gemType)
            {
                case GemType.Red:
                    return UnitClass.Swordman;
                case GemType.Blue:
                    return UnitClass.Infantry;
                case GemType.Green:
                    return UnitClass.Archer;
                case GemType.Yellow:
                    return UnitClass.Thrower;
                case GemType.Purple:
                    return UnitClass.Heavy;
                case GemType.Orange:
                    return UnitClass.Lancer;
                default:
                    return UnitClass.None;
            }
        }


        /// <summary>
        /// Any gem type outside the six colours, such as Rainbow, falls back to the red sprite name
        /// rather than failing.
        /// </summary>
        public static BattleGem.SpriteNames AsSpriteName(this GemType gemType)
        {
            switch (gemType)
            {
                case GemType.Red:
                    return BattleGem.SpriteNames.GemRed;
                case GemType.Blue:
                    return BattleGem.SpriteNames.GemBlue;
                case GemType.Green:
                    return BattleGem.SpriteNames.GemGreen;
                case GemType.Yellow:
                    return BattleGem.SpriteNames.GemYellow;
                case GemType.Purple:
                    return BattleGem.SpriteNames.GemPurple;
                case GemType.Orange:
                    return BattleGem.SpriteNames.GemOrange;
                default:
                    return BattleGem.SpriteNames.GemRed;
            }
        }


        /// <summary>
        /// String form of the gem sprite names; unlike AsSpriteName, unlisted types give an empty
        /// string instead of the red gem.
        /// </summary>
        public static string AsSprite(this GemType gemType)
        {
            switch (gemType)
            {
                case GemType.Red:
                    return "GemRed";
                case GemType.Blue:
                    return "GemBlue";
                case GemType.Green:
                    return "GemGreen";
                case GemType.Yellow:
                    return "GemYellow";
                case GemType.Purple:
                    return "GemPurple";
                case GemType.Orange:
                    return "GemOrange";
                default:
                    return string.Empty;
            }
        }


        /// <summary>
        /// Colour palette for gems, all fully opaque. Destructible is near-black, and Rainbow and
        /// any other value fall back to white.
        /// </summary>
        public static Color AsColor(this GemType gemType)
        {
            switch (gemType)
            {
                case GemType.Red:
                    return new Color(1f, 0, 0, 1f);
                case GemType.Blue:
                    return new Color(0, .686f, 1f, 1f);
                case GemType.Green:
                    return new Color(.49f, 1f, 0, 1f);
                case GemType.Yellow:
                    return new Color(1f, 0.89f, 0, 1f);
                case GemType.Purple:
                    return new Color(0.945f, 0, 1f, 1f);
                case GemType.Orange:
                    return new Color(1f, .6f, 0, 1f);
                case GemType.Destructible:
                    return new Color(0.05f, 0.05f, 0.05f, 1f);
                default:
                    return Color.white;
            }
        }

        /// <summary>
        /// Second palette for fragments, with slightly different values from AsColor. The
        /// three-argument Color constructor leaves alpha at 1, and the /255f divisions only write
        /// channels as 0 to 255 fractions, so 255f / 255f is 1.
        /// </summary>
        public static Color AsFragColor(this GemType type)
        {
            switch (type) {
                case GemType.Red: return new Color(255f / 255f, 0 / 255f, 0 / 255f);
                case GemType.Green: return new Color(0 / 255f, 255f / 255f, 0 / 255f);
                case GemType.Blue: return new Color(0 / 255f, 0.7f, 255f / 255f);
                case GemType.Yellow: return new Color(255f / 255f, 255f / 255f, 0 / 255f);
                case GemType.Orange: return new Color(255f / 255f, 0.56f, 0 / 255f);
                case GemType.Purple: return new Color(0.6f, 0.19f, 0.78f);
                case GemType.Rainbow: return new Color(255f / 255f, 255f / 255f, 255f / 255f);
                case GemType.Destructible: return new Color(0.1f, 0.1f, 0.1f);
                default:
                return Color.white;
            }
        }

        #endregion


        #region Generic

        /// <summary>
        /// Adds an object of T to a List. Ensures it is not already in the list, and if so, does nothing.
        /// </summary>
        /// <param name="list"></param>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool AddUnique<T>(this List<T> list, T item)
        {
            // Contains does a linear search using the element type's equality, so each call costs
            // O(n) in the list length. Returns false and leaves the list unchanged when the item
            // is already present.
            if (list.Contains(item))
            {
                return false;
            }

            list.Add(item);

            return true;
        }

        /// <summary>
        /// Adds a BattleGem to a list of BattleGems if it is not already present
        /// </summary>
        /// <param name="list"></param>
        /// <param name="gem"></param>
        /// <returns></returns>
        public static bool AddUnique(this List<BattleGem> list, BattleGem gem)
        {
            // Same behaviour as the generic AddUnique; for a List<BattleGem>, C# overload
            // resolution picks this non-generic version.
            if (list.Contains(gem))
            {
                return false;
            }

            list.Add(gem);

            return true;
        }

        /// <summary>
        /// Adds a UnitClass to a list if it is not already present
        /// </summary>
        /// <param name="list"></param>
        /// <param name="c"></param>
        /// <returns></returns>
        public static bool AddUnique(this List<UnitClass> list, UnitClass c)
        {
            // For a List<UnitClass> the enum values are compared by value, so each class can
            // appear in the list only once.
            if (list.Contains(c))
            {
                return false;
            }

            list.Add(c);

            return true;
        }

        /// <summary>
        /// Returns the AttackType of this UnitClass
        /// </summary>
        /// <param name="in_c"></param>
        /// <returns></returns>
        public static AttackType AsAttackType(this UnitClass in_c)
        {
            // Only Archer and Thrower are ranged; every other listed class, bosses included, is
            // melee. Unlisted classes are logged and also treated as melee.
            switch (in_c)
            {
                case UnitClass.Swordman:
                    return AttackType.Melee;
                case UnitClass.Archer:
                    return AttackType.Ranged;
                case UnitClass.Infantry:
                    return AttackType.Melee;
                case UnitClass.Thrower:
                    return AttackType.Ranged;
                case UnitClass.Heavy:
                    return AttackType.Melee;
                case UnitClass.Lancer:
                    return AttackType.Melee;
                case UnitClass.HeroUnitClassCount:
                    return AttackType.Melee;
                case UnitClass.BossHammerHead:
                    return AttackType.Melee;
                case UnitClass.BossHighShaman:
                    return AttackType.Melee;
                case UnitClass.BossSiegeTower:
                    return AttackType.Melee;
                case UnitClass.BossSpikyBeast:
                    return AttackType.Melee;
                case UnitClass.BossWarlord:
                    return AttackType.Melee;
                default:
                    TDebug.LogWarning("Cannot find attack type for class: " + in_c);
                    return AttackType.Melee;
            }
        }


        /// <summary>
        /// Returns the DamageSource of this UnitClass
        /// </summary>
        /// <param name="in_c"></param>
        /// <returns></returns>
        public static DamageSource AsDamageSource(this UnitClass in_c)
        {
            // Used with the DamageSource AsPoolName below to choose a hit effect. Unlisted classes
            // log a warning and default to Slash.
            switch (in_c)
            {
                case UnitClass.Swordman:        return DamageSource.Slash;
                case UnitClass.Archer:          return DamageSource.Projectile;
                case UnitClass.Infantry:        return DamageSource.Slash;
                case UnitClass.Thrower:         return DamageSource.Projectile;
                case UnitClass.Heavy:           return DamageSource.Blunt;
                case UnitClass.Lancer:          return DamageSource.Thrust;
                case UnitClass.HeroUnitClassCount:  return DamageSource.Slash;
                case UnitClass.BossHammerHead:  return DamageSource.Blunt;
                case UnitClass.BossHighShaman:  return DamageSource.Spell;
                case UnitClass.BossSiegeTower:  return DamageSource.Projectile;
                case UnitClass.BossSpikyBeast:  return DamageSource.Thrust;
                case UnitClass.BossWarlord:     return DamageSource.Slash;
                default:
                    TDebug.LogWarning("Cannot find damage source type for class: " + in_c);
                    return DamageSource.Slash;
            }
        }



        /// <summary>
        /// Lazily built caches of localised names, indexed by the integer value of UnitClass. All
        /// callers share them for the life of the program.
        /// </summary>
        private static string[] heroNameStrings;
        private static string[] trollHeroNameStrings;
        static string[] classStrings = null;
        /// <summary>
        /// Returns a UnitClass as a name for this class ( an actual unit's name, not hero name )
        /// </summary>
        /// <param name="in_c"></param>
        /// <returns></returns>
        public static string AsString(this UnitClass in_c)
        {
            // The cache is filled on first use, and only when it is null or empty. After that
            // every call reads the array without asking LocalisationManager again.
            if (classStrings == null || classStrings.Length <= 0) {
                // Holds 13 entries, so it covers the UnitClass integer values 0 to 12; the lookup
                // below indexes directly by (int)in_c.
                classStrings = new string[13];
                LocalisationManager lm = LocalisationManager.Instance;
                for (int i = 0; i < classStrings.Length; i++) {
                    // The key is built from the enum member name. For example, a member named
                    // Archer looks up "ui_Archer_name".
                    classStrings[i] = lm.GetString("ui_" + ((UnitClass)i).ToString() + "_name");
                }
            }
            // Indexes directly by the enum's integer value with no range check.
            return classStrings[(int)in_c];
        }


        /// <summary>
        /// Returns a UnitClass as a name suitable for the Hero screen name drop
        /// </summary>
        /// <param name="in_c"></param>
        /// <returns></returns>
        public static string AsHeroNameString(this UnitClass in_c)
        {
            // Same lazy cache pattern as AsString, using the separate heroNameStrings array.
            if (heroNameStrings == null || heroNameStrings.Length <= 0) {
                heroNameStrings = new string[13];
                LocalisationManager lm = LocalisationManager.Instance;
                for (int i = 0; i < heroNameStrings.Length; i++) {
                    // The suffix has no underscore before "hero", so a member named Archer looks
                    // up "ui_Archerhero_name".
                    heroNameStrings[i] = lm.GetString("ui_" + ((UnitClass)i).ToString() + "hero_name");
                }
            }
            return heroNameStrings[(int)in_c];
        }

        /// <summary>
        /// Returns a unitclass as a name suitable for the enemy hero screen dropdown
        /// </summary>
        /// <param name="in_c"></param>
        /// <returns></returns>
        public static string AsTrollHeroNameString(this UnitClass in_c)
        {
            // Same lazy cache pattern again, kept in trollHeroNameStrings.
            if (trollHeroNameStrings == null || trollHeroNameStrings.Length <= 0) {

                trollHeroNameStrings = new string[13];
                LocalisationManager lm = LocalisationManager.Instance;
                for (int i = 0; i < trollHeroNameStrings.Length; i++) {
                    // A member named Archer looks up "ui_Archerenemyhero_name".
                    trollHeroNameStrings[i] = lm.GetString("ui_" + ((UnitClass)i).ToString() + "enemyhero_name");
                }
            }
            return trollHeroNameStrings[(int)in_c];
        }


        /// <summary>
        /// Returns the type of gem that corresponds to killing a unit of this class
        /// </summary>
        /// <param name="in_c"></param>
        /// <returns></returns>
        public static GemType AsEnemyGemType(this UnitClass in_c)
        {
            // Same class-to-colour pairing as AsGemType(UnitClass) further down, except for two
            // cases. None returns GemType.Count. Any other unlisted class is logged by its
            // localised name and treated as Red.
            switch (in_c)
            {
                case UnitClass.Swordman:    return GemType.Red;
                case UnitClass.Archer:      return GemType.Green;
                case UnitClass.Infantry:    return GemType.Blue;
                case UnitClass.Thrower:     return GemType.Yellow;
                case UnitClass.Heavy:       return GemType.Purple;
                case UnitClass.Lancer:      return GemType.Orange;
                case UnitClass.None:        return GemType.Count;
                default:
                    TDebug.LogWarning("Could not get gem type for unitclass: " + AsString(in_c));
                    return GemType.Red;
            }
        }



        /// <summary>
        /// Returns a UnitClass (Hero Class) as a Unit/hero pool name
        /// </summary>
        /// <param name="in_s"></param>
        /// <param name="hero"></param>
        /// <returns></returns>
        public static string AsPoolName(this UnitClass in_s, bool hero = true)
        {
            // The hero flag matters only for the six player classes, choosing between "Hero_" and
            // "Unit_" pool prefixes. HeroUnitClassCount always gives the skeleton unit pool, and
            // bosses always give their own pools. Other classes log a warning and return an empty
            // string.
            switch (in_s)
            {
                case UnitClass.Archer:  return hero ? "Hero_Archer" : "Unit_Archer";
                case UnitClass.Heavy:   return hero ? "Hero_Heavy" : "Unit_Heavy";
                case UnitClass.Infantry: return hero ? "Hero_Infantry" : "Unit_Infantry";
                case UnitClass.Lancer:  return hero ? "Hero_Lancer" : "Unit_Lancer";
                case UnitClass.Swordman:    return hero ? "Hero_Swordman" : "Unit_Swordman";
                case UnitClass.Thrower: return hero ? "Hero_Thrower" : "Unit_Thrower";
                case UnitClass.HeroUnitClassCount: return "Unit_Skeleton";
                case UnitClass.BossHammerHead: return "Boss_HammerHead";
                case UnitClass.BossHighShaman: return "Boss_HighShaman";
                case UnitClass.BossSiegeTower: return "Boss_SiegeTower";
                case UnitClass.BossSpikyBeast: return "Boss_SpikyBeast";
                case UnitClass.BossWarlord: return "Boss_Warlord";
                default:
                    TDebug.LogWarning("Cannot find unit pool name for: " + in_s);
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the sprite name ( a base that must be added to ) for a hero button for the specified class
        /// </summary>
        /// <param name="in_c"></param>
        /// <returns></returns>
        public static string AsHeroBtnSpriteName(this UnitClass in_c)
        {
            // Returns a prefix that still needs a suffix, for example "btn_HeroArcher_". Lancer
            // uses the "HeroPikeman_" base. Any class without a hero button logs a warning and
            // gets back just "btn_".
            string sprite = "btn_";
            switch (in_c)
            {
                case UnitClass.Archer:
                    sprite += "HeroArcher_";
                    break;
                case UnitClass.Heavy:
                    sprite += "HeroHeavy_";
                    break;
                case UnitClass.Infantry:
                    sprite += "HeroInfantry_";
                    break;
                case UnitClass.Lancer:
                    sprite += "HeroPikeman_";
                    break;
                case UnitClass.Swordman:
                    sprite += "HeroSwordman_";
                    break;
                case UnitClass.Thrower:
                    sprite += "HeroThrower_";
                    break;
                default:
                    TDebug.LogWarning("No hero button definition for unit class: " + in_c.ToString());
                    break;
            }
            return sprite;
        }

        /// <summary>
        /// Returns the flag color for a specific UnitClass
        /// </summary>
        /// <param name="in_class"></param>
        /// <returns></returns>
        public static Color AsCampFlagColour(this UnitClass in_class)
        {
            // Magenta is both the starting value and the result for any class not in the switch,
            // so only Archer and Heavy produce cyan.
            Color c = Color.magenta;
            switch (in_class)
            {
                case UnitClass.Archer:
                case UnitClass.Heavy:
                    c = Color.cyan;
                    break;
                case UnitClass.Swordman:
                case UnitClass.Infantry:
				case UnitClass.Lancer:
				case UnitClass.Thrower:
                    c = Color.magenta;
                    break;
            }
            return c;
        }


        /// <summary>
        /// Returns a UnitClass as a GemType representing that class.
        /// </summary>
        /// <param name="in_s"></param>
        /// <returns></returns>
        public static GemType AsGemType(this UnitClass in_s)
        {
            // Inverse of the six colour cases in AsClass(GemType). Any other class, including
            // bosses and None, gives GemType.Count.
            switch (in_s)
            {
                case UnitClass.Archer:      return GemType.Green;
                case UnitClass.Heavy:       return GemType.Purple;
                case UnitClass.Infantry:    return GemType.Blue;
                case UnitClass.Lancer:      return GemType.Orange;
                case UnitClass.Swordman:    return GemType.Red;
                case UnitClass.Thrower:     return GemType.Yellow;
                default:
                    return GemType.Count;
            }
        }


        #endregion


        #region Spell

        /// <summary>
        /// Returns the sprite name for a spell
        /// </summary>
        /// <param name="spell"></param>
        /// <returns></returns>
        public static string AsSpriteName(this Spell spell)
        {
            // Maps each spell to its icon sprite name; these names differ from the pool names
            // below. None gives an empty string with no warning. Any other unlisted value logs a
            // warning and falls back to the Fire storm icon.
            switch (spell)
            {
                case Spell.Fire:
                    return "Spell_FireStorm";
                case Spell.Freeze:
                    return "Spell_Icicle";
                case Spell.Lightning:
                    return "Spell_Lightning";
                case Spell.Meteor:
                    return "Spell_Meteorite";
                case Spell.SummonSkeletons:
                    return "Spell_SummonSkeleton";
                case Spell.Whirlwind:
                    return "Spell_Whirlwind";
                case Spell.BlackHole:
                    return "Spell_Blackhole";
                case Spell.Gravity:
                    return "Spell_GravityPull";
                case Spell.Snowball:
                    return "Spell_SnowBall";
                case Spell.GaleForceWinds:
                    return "Spell_GaleForceWind";
                case Spell.FireRain:
                    return "Spell_FireRain";
                case Spell.ChainLightning:
                    return "Spell_ChainLightning";
				case Spell.None:
					return string.Empty;
                default:
                    TDebug.LogWarning("Cannot find sprite name for Spell: " + spell);
                    return "Spell_FireStorm";
            }
        }



        /// <summary>
        /// Returns the pool name for a spell
        /// </summary>
        /// <param name="spell"></param>
        /// <returns></returns>
        public static string AsPoolName(this Spell spell)
        {
            // Maps each spell to the name of the pool its effect is spawned from. None and other
            // unlisted values reach the default case, log a warning and return an empty string.
            switch (spell)
            {
                case Spell.Fire:
                    return "Spell_Fire";
                case Spell.Freeze:
                    return "Spell_Freeze";
                case Spell.Lightning:
                    return "Spell_LightningStorm";
                case Spell.Meteor:
                    return "Spell_Meteor";
                case Spell.SummonSkeletons:
                    return "Spell_RaiseDead";
                case Spell.Whirlwind:
                    return "Spell_Whirlwind";
                case Spell.ChainLightning:
                    return "Spell_ChainLightning";
                case Spell.BlackHole:
                    return "Spell_BlackHole";
                case Spell.FireRain:
                    return "Spell_FireRain";
                case Spell.Gravity:
                    return "Spell_Gravity";
                case Spell.Snowball:
                    return "Spell_Snowball";
                case Spell.GaleForceWinds:
                    return "Spell_GaleForceWinds";
                default:
                    TDebug.LogWarning("Cannot find Instance Type for Spell: " + spell);
                    return string.Empty;
            }
        }


        /// <summary>
        /// Builds a bit set with one bit per spell at its enum integer value. For example, spells
        /// with values 0 and 3 give 1 | 8 = 9, and duplicates set the same bit again.
        /// </summary>
        public static int AsBitMask(this Spell[] spells)
        {
            int result = 0;
            int len = spells.Length;
            for (int i = 0; i < len; i++)
            {
                // The & 31 keeps the shift count in 0 to 31. C# already masks int shift counts
                // this way, so the result matches AsBitMask(Spell) for each element.
                result |= ( 1 << ( AsSpellIndex(spells[i]) &31 ) );
            }
            return result;
        }


        /// <summary>
        /// The spell's index is its underlying enum integer, and both bit mask methods and
        /// AsSpellArray rely on it.
        /// </summary>
        public static int AsSpellIndex(this Spell spell)
        {
            return (int)spell;
        }


        public static int AsBitMask(this Spell spell)
        {
            // Single-spell form of the mask; OR-ing these for each spell gives the same value as
            // the array overload.
            return 1 << ( (int)spell );
        }


        public static string AsLocalisationString(this Spell spell)
        {
            // Gives the localisation key for each spell. The spell_N numbering is not the enum
            // order, but it matches the spell_N price fields used in MedallionCost. Unlisted
            // spells log a warning and use "spell_1".
            switch (spell) {
                case Spell.Fire:    return "spell_1";
                case Spell.Freeze:  return "spell_3";
                case Spell.Lightning: return "spell_6";
                case Spell.Meteor:  return "spell_2";
                case Spell.SummonSkeletons: return "spell_4";
                case Spell.Whirlwind:  return "spell_5";
                case Spell.ChainLightning:  return "spell_12";
                case Spell.BlackHole:   return "spell_7";
                case Spell.FireRain:    return "spell_11";
                case Spell.Gravity:     return "spell_8";
                case Spell.Snowball:    return "spell_9";
                case Spell.GaleForceWinds:   return "spell_10";

                default:
                    TDebug.LogWarning("Cannot find Instance Type for Spell: " + spell);
                    return "spell_1";
            }
        }


        /// <summary>
        /// Inverse of AsBitMask. It checks bits 0 to 11 only, so it can return up to 12 spells in
        /// ascending enum order and ignores any higher bits. For example, a mask of 9 gives the
        /// spells with values 0 and 3.
        /// </summary>
        public static Spell[] AsSpellArray(this int spellBitMask)
        {
            List<Spell> tempList = new List<Spell>();

            for (int i = 0; i < 12; i++)
            {
                if ((spellBitMask & (1 << i)) != 0)
                {
                    tempList.Add((Spell)i);
                }
            }

            return tempList.ToArray();
        }


        /// <summary>
        /// The price is a shared base plus a per-spell amount from PriceManager.Instance, where the
        /// spell_N fields follow the same numbering as AsLocalisationString. For example, a base of
        /// 100 and spell_2 of 50 give Meteor a cost of 150.
        /// </summary>
        public static int MedallionCost(this Spell in_spell)
        {
            int priceOffset = PriceManager.Instance.spellBase;

            switch (in_spell) {
                case Spell.Fire: return priceOffset + PriceManager.Instance.spell_1;
                case Spell.Meteor: return priceOffset + PriceManager.Instance.spell_2;
                case Spell.Freeze: return priceOffset + PriceManager.Instance.spell_3;
                case Spell.SummonSkeletons: return priceOffset + PriceManager.Instance.spell_4;
                case Spell.Whirlwind: return priceOffset + PriceManager.Instance.spell_5;
                case Spell.Lightning: return priceOffset + PriceManager.Instance.spell_6;
                case Spell.BlackHole: return priceOffset + PriceManager.Instance.spell_7;
                case Spell.Gravity: return priceOffset + PriceManager.Instance.spell_8;
                case Spell.Snowball: return priceOffset + PriceManager.Instance.spell_9;
                case Spell.GaleForceWinds: return priceOffset + PriceManager.Instance.spell_10;
                case Spell.FireRain: return priceOffset + PriceManager.Instance.spell_11;
                case Spell.ChainLightning: return priceOffset + PriceManager.Instance.spell_12;
            }
            // Reached by None and any unlisted spell, which are charged a flat 500 instead of the
            // base-plus-offset formula.
            return 500;
        }

        #endregion Spell

        #region Unit

        /// <summary>
        /// Returns a new list holding the units of the given class in their original order; the
        /// source list is not modified.
        /// </summary>
        public static List<Unit> GetClass( this List<Unit> list, UnitClass _class )
        {
            List<Unit> unitList = new List<Unit>();
            foreach( Unit unit in list ) {
                if( unit.Class == _class ) {
                    unitList.Add( unit );
                }
            }

            return unitList;
        }

        /// <summary>
        /// Sorts the list in place: the regrouped order is built in a separate list, and then the
        /// original list is cleared and refilled.
        /// </summary>
        public static void SortClass( this List<Unit> list )
        {
            List<Unit> sortedUnits = new List<Unit>();

            // Units are regrouped in a fixed class order, keeping their relative order within each
            // class. Units of any class not listed here, such as None or HeroUnitClassCount, follow
            // in their own order.
            foreach( Unit u in list.GetClass( UnitClass.Swordman ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.Infantry ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.Lancer ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.Heavy ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.Archer ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.Thrower ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.BossHammerHead ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.BossHighShaman ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.BossSiegeTower ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.BossSpikyBeast ) ) {
                sortedUnits.Add( u );
            }
            foreach( Unit u in list.GetClass( UnitClass.BossWarlord ) ) {
                sortedUnits.Add( u );
            }
            // Appends every unit not yet placed. Contains is a linear search, so this pass costs
            // O(n²) in the list length.
            foreach( Unit u in list ) {
                if( !sortedUnits.Contains( u ) ) {
                    sortedUnits.Add( u );
                }
            }

            // Clearing and refilling, instead of assigning a new list, keeps the caller's list
            // reference valid.
            list.Clear();

            foreach( Unit u in sortedUnits ) {
				list.Add( u );
			}

        }

        /// <summary>
        /// Adds a Unit to a list if it is not already present
        /// </summary>
        /// <param name="list"></param>
        /// <param name="unit"></param>
        /// <returns></returns>
        public static bool AddUnique(this List<Unit> list, Unit unit)
        {
            // Same uniqueness rule as the other AddUnique overloads, applied to units using
            // List<Unit>.Contains.
            if (list.Contains(unit))
            {
                return false;
            }

            list.Add(unit);

            return true;
        }


        /// <summary>
        /// Returns the living units from this list that have the fewest targeters.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
		public static List<Unit> VacantUnits(this List<Unit> list)
		{
			// The first pass skips dead units and adds a unit whenever its targeter count is at or
			// below the lowest count seen so far. Units added before the minimum dropped may
			// therefore have counts above the final minimum.
			List<Unit> vacantUnits = new List<Unit>();
			// A value of -1 marks that no living unit has been seen yet, because a real targeter
			// count cannot be negative.
			int minamountOfTargeters = -1;
			foreach (Unit unit in list){
				if (!unit.Alive) continue;
				// The targeter count is the sum of the two targeter collections, m_targetersM and
				// m_targetersR.
				int targeters = unit.m_targetersM.Count + unit.m_targetersR.Count;


				if (minamountOfTargeters == -1){
					minamountOfTargeters = targeters;
					vacantUnits.Add(unit);
				}else{
					if (targeters < minamountOfTargeters){
						minamountOfTargeters = targeters;
						vacantUnits.Add(unit);
					}else if (targeters == minamountOfTargeters){
						vacantUnits.Add(unit);
					}
				}
			}

			// The second pass walks backwards and removes units above the final minimum. For
			// example, counts 3, 1, 2, 1 are first collected as [3, 1, 1] and then trimmed to the
			// two units with 1. With no living units the result is empty.
			for(int i = vacantUnits.Count-1; i >= 0; i--){
				Unit unit = vacantUnits[i];
				int targeters = unit.m_targetersM.Count + unit.m_targetersR.Count;
				if (targeters > minamountOfTargeters){
					vacantUnits.Remove(unit);
				}
			}

			return vacantUnits;
		}

        /// <summary>
        /// Flips a unit, keeping its transforms intact
        /// </summary>
        /// <param name="in_unit"></param>
        public static void FlipUnit(this Transform in_unit)
        {
            // Turns the root 180 degrees about y, and the rounding keeps repeated flips from
            // drifting by float error.
            Vector3 objectRotation = in_unit.eulerAngles;
            in_unit.eulerAngles = new Vector3(
                objectRotation.x,
                Mathf.Round(objectRotation.y + 180),
                objectRotation.z
                );

            // AllTransforms puts the root first, so starting at index 1 mirrors only the
            // descendants.
            Transform[] allTransforms = in_unit.AllTransforms();
            for (int i = 1; i < allTransforms.Length; i++)
            {
                Vector3 localPos = allTransforms[i].localPosition;
                // Mirrors every descendant's local z position. Applying FlipUnit twice restores
                // both the rotation (mod 360) and the positions.
                allTransforms[i].localPosition = new Vector3(localPos.x, localPos.y, -localPos.z);
            }
        }

        #endregion Unit

        #region Transform Search Functions

        /// <summary>
        /// Gets the Transform for a child, at any level, by name
        /// </summary>
        /// <param name="target"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Transform Search(this Transform target, string name)
        {
            // A null target gives null, which also ends the recursion for this branch.
            if (target == null)
                return null;
            // Depth-first pre-order search: the node itself is checked before its children, so the
            // first match in that order wins.
            if (target.name == name)
                return target;

            // The children are copied into an array before recursing.
            Transform[] children = new Transform[target.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = target.GetChild(i);
            }

            foreach (Transform child in children)
            {
                // Stops at the first subtree that finds a match, so later siblings are not
                // searched.
                Transform result = child.Search(name);
                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Returns a child map of all children of this transform. Useful for fast child lookup
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Dictionary<string, GameObject> ChildMap(this Transform target)
        {
            // Where two objects in the hierarchy share a name, the first met (the root, then
            // depth first) keeps it.
            Dictionary<string, GameObject> dict = new Dictionary<string, GameObject>();
            //first add this transform to the list
            dict.Add(target.name, target.gameObject);

            // The root is keyed with Add, so an empty dictionary never throws here; deeper
            // duplicates go through GenerateChildMap, which skips names already present.
            Transform[] children = new Transform[target.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = target.GetChild(i);
            }

            foreach (Transform child in children)
            {
                GenerateChildMap(child, dict);
            }

            return dict;
        }

        /// <summary>
        /// Recursive helper for ChildMap. It adds this node only if its name is new and then visits
        /// the children in index order, filling the dictionary it is given.
        /// </summary>
        static void GenerateChildMap(this Transform target, Dictionary<string, GameObject> dictionary)
        {
            if (!dictionary.ContainsKey(target.name))
                dictionary.Add(target.name, target.gameObject);

            Transform[] children = new Transform[target.childCount];
            for (int i = 0; i < children.Length; i++)
            {
                children[i] = target.GetChild(i);
            }

            foreach (Transform child in children)
            {
                GenerateChildMap(child, dictionary);
            }
        }

        /// <summary>
        /// Returns all components of type T, on this object and any children objects
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="target"></param>
        /// <returns></returns>
        public static T[] GetAll<T>(this Transform target) where T : Component
        {

            // GetComponent returns at most one component per object, so each object contributes
            // zero or one T, with the root first and then each child's subtree in index order.
            List<T> comps = new List<T>();

            if (target.GetComponent<T>())
            {
                comps.Add(target.GetComponent<T>());
            }

            for (int i =0; i < target.childCount; i++)
            {
                // The recursive call always returns an array, possibly empty, so the null check
                // never skips a child.
                T[] newComps = GetAll<T>(target.GetChild(i));
                if (newComps != null)
                {
                    foreach (T c in newComps)
                    {
                        comps.Add(c);
                    }
                }
            }
            return comps.ToArray();

        }

        /// <summary>
        /// Returns all SpriteRenderers on this object and any children
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static SpriteRenderer[] AllRenderers(this Transform target)
        {
            // Same depth-first pattern as GetAll, fixed to SpriteRenderer: the root's renderer
            // comes first, then each child subtree in index order.
            List<SpriteRenderer> renderers = new List<SpriteRenderer>();

            if (target.GetComponent<SpriteRenderer>()) {
                renderers.Add(target.GetComponent<SpriteRenderer>());
            }

            for (int i = 0; i < target.childCount; i++)
            {
                SpriteRenderer[] childRenderers = AllRenderers(target.GetChild(i));
                if (childRenderers != null) {
                    foreach (SpriteRenderer s in childRenderers) {
                        renderers.Add(s);
                    }
                }
            }
            return renderers.ToArray();
        }

        /// <summary>
        /// Returns all transforms on this object and any children, including itself
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        public static Transform[] AllTransforms(this Transform target)
        {
            // Returns the root at index 0 followed by its descendants depth-first. FlipUnit relies
            // on this order to skip the root.
            List<Transform> transforms = new List<Transform>();

            if (target.transform != null)
            {
                transforms.Add(target.transform);
            }

            for (int i = 0; i < target.childCount; i++)
            {
                Transform[] childTransforms = AllTransforms(target.GetChild(i));
                if (childTransforms != null)
                {
                    foreach (Transform s in childTransforms)
                    {
                        transforms.Add(s);
                    }
                }
            }
            return transforms.ToArray();
        }

        /// <summary>
        /// Helper function for updating an airborne units shadow - shadow gets smaller as the unit gets
        /// higher
        /// </summary>
        /// <param name="shadowTransform"></param>
        /// <param name="groundYValue"></param>
        /// <param name="unitPosition"></param>
        /// <param name="originalShadowScale"></param>
        /// <param name="yMult"></param>
        public static void UpdateAirborneShadow(Transform shadowTransform, float groundYValue, Vector3 unitPosition, float originalShadowScale, float yMult)
        {
            // Height above the ground line; a unit below the ground gives a negative height and a
            // larger shadow.
            float height = unitPosition.y - groundYValue;//get the units y, relative to ground
            // The height is divided by Settings.Instance.m_maxShadowScaleHeight, so 0 means on the
            // ground and 1 means at the height where the shadow is smallest.
            float heightPercentage = height / Settings.Instance.m_maxShadowScaleHeight;

            // The shadow starts 0.1 smaller than its original scale and then shrinks linearly with
            // height.
            float minSize = originalShadowScale - 0.1f;

            //now apply the height percentage
            minSize *= (1 - heightPercentage);
            // Clamps the size to at least 0.1. For example, with an original scale of 1, a height
            // of 2 and a max height of 4, the fraction is 0.5 and the size is 0.9 × 0.5 = 0.45. At
            // or above the max height the product is zero or negative, so the clamp gives 0.1.
            minSize = Mathf.Max(minSize, 0.1f);



            // The size is computed even without a shadow; a missing or destroyed transform just
            // skips the update.
            if (shadowTransform)
            {
                // The shadow keeps its own z, takes the unit's x and is pinned to the ground y, so
                // only the scale shows the height.
                shadowTransform.position = new Vector3(
                    unitPosition.x,
                    groundYValue,
                    shadowTransform.position.z
                    );
                // yMult scales the height of the shadow relative to its width, and z scale stays
                // at 1.
                shadowTransform.localScale = new Vector3( minSize, minSize * yMult, 1 );

            }
        }


        #endregion Transform Search Functions

        #region Effect/Audio

        /// <summary>
        /// Maps a damage source to a hit effect pool. Blunt and Projectile share the same effect.
        /// Spell returns an empty string without a warning, and unlisted sources return empty with
        /// a warning, so callers must skip spawning on empty.
        /// </summary>
        public static string AsPoolName(this DamageSource in_s)
        {
            switch (in_s)
            {
                case DamageSource.Blunt:
                    return "Effect_Hit_Blunt_01";
                case DamageSource.Projectile:
                    return "Effect_Hit_Blunt_01";
                case DamageSource.Slash:
                    return "Effect_Hit_Slash_01";
                case DamageSource.Spell:
                    return string.Empty;
                case DamageSource.Thrust:
                    return "Effect_Hit_Thrust_01";
                default:
                    TDebug.LogWarning("Cannot find damage pool name for: " + in_s);
                    return string.Empty;
            }
        }

        #endregion

        #region Level

        public static string AsMinutesSeconds(this float in_seconds )
        {
            // Whole seconds are taken first, so the fraction is dropped, not rounded: 125.7
            // becomes 125.
            int sec = Mathf.FloorToInt( in_seconds );
            // sec / 60 is integer division before FloorToInt, so 125 gives 2 minutes, and the next
            // line leaves 5 seconds, making "2:05".
            int min = Mathf.FloorToInt( sec / 60 );
            sec %=  60;

            // Minutes are not padded or capped, so 3725 seconds gives "62:05" rather than an hours
            // form.
            string time = min.ToString() + ":" + sec.ToString("00");

            return time;
        }

        #endregion

        #region Int

        public static string AsDisplayString( this int in_int )
        {
            // Uses the current culture's group separator, so 1234 becomes "1,234" under an English
            // culture.
            string display = in_int.ToString("#,##0");

            // Values of one million or more switch to a short form with up to two decimals. For
            // example, 2,500,000 gives "2.5M" and 1,234,567 gives "1.23M". Negative values keep
            // the grouped form.
            if (Mathf.FloorToInt((in_int / 1000000f)) > 0){
                display = (in_int/1000000f).ToString("0.##" )+"M";
            }

            return display;
        }

        #endregion

        #region Animation

        /// <summary>
        /// Plays an animation clip, optionally ignoring the time scale
        /// </summary>
        /// <param name="animator"></param>
        /// <param name="clipName"></param>
        /// <param name="useTimeScale"></param>
        /// <param name="onComplete"></param>
        /// <returns></returns>
        public static IEnumerator Play( this Animator animator, string clipName, bool useTimeScale, Action onComplete )
        {
            // Starts the named state on layer 0 at normalized time 0.1. As an iterator, nothing
            // here runs until the enumerator is stepped, for example through StartCoroutine.
            animator.Play( clipName, 0 ,0.1f );

            //if we don't want to use time scale, we have to use IEnumerator
            if( !useTimeScale){
                //increase the speed of the animator massively so we can run through the complete animation
                TDebug.Log("Started this animation! ( "+ clipName+ " ) ");
                // The very high speed runs the clip to its end almost at once; the loop below only
                // waits in real time before cleaning up.
                animator.speed = 90000;
                bool isPlaying = true;
                float time = 0;
                while( isPlaying )
                {
                    // Unscaled delta time keeps the wait going while Time.timeScale is zero, for
                    // example during a pause.
                    time += Time.unscaledDeltaTime;
                    // The animation is treated as done after 0.75 seconds of real time, whatever
                    // the clip length.
                    if( time >= 0.75f ) {
                        isPlaying = false;
                    }

					yield return new WaitForEndOfFrame();
                }

                // Waits one more frame before resetting speed, so the animator gets a final update
                // at the high speed.
                yield return null;

				//now that it is by the end of the animation, make the animation and the gameobject inactive again.
                animator.speed = 1;
				// Speed goes back to 1 before the object is deactivated, so the next activation
				// plays at normal speed.
				animator.gameObject.SetActive(false);

                // onComplete runs only on this unscaled path, after the object is inactive; a null
                // callback is skipped.
                if( onComplete != null ) {
                    TDebug.Log("Start onComplete");
                    onComplete();
                }
            }
            else {
                // With time scale in use, the state is played again by name and the coroutine ends
                // at once. The object is not deactivated and onComplete is not called.
                animator.Play(clipName);


            }
        }

        #endregion Animation

        #region Game Modes 

        public static string AsSpriteIcon(this GameModifiers gameMode)
        {
            // Only the eight listed modifiers have icons; any other value returns the empty string
            // set here.
            string s = string.Empty;

            switch (gameMode)
			{
				case GameModifiers.Bomb:                s = "GameModeIcon_BombGem";     break;
				case GameModifiers.DirectionChanger:    s = "GameModeIcon_DirectionChange"; break;
				case GameModifiers.Goo:                 s = "GameModeIcon_GooGem";          break;
				case GameModifiers.Holes:               s = "GameModeIcon_Holes";           break;
				case GameModifiers.Ice:                 s = "GameModeIcon_IceBlock";        break;
				case GameModifiers.Move:                s = "GameModeIcon_MoveMode";        break;
				case GameModifiers.Rock:                s = "GameModeIcon_Rocks";           break;
				case GameModifiers.Time:                s = "GameModeIcon_TimeMode";        break;
            }

            return s;
        }

        public static string AsTooltipLocalisationCode(this GameModifiers gameMode)
        {
            string s = string.Empty;
            // Gives the tooltip localisation key for each listed modifier, named after the same
            // board modifier as its icon above; unlisted modifiers give an empty string.
            switch (gameMode)
            {
                case GameModifiers.Bomb: s = "Tooltip_BoardModBomb"; break;
                case GameModifiers.DirectionChanger: s = "Tooltip_BoardModDirectionChange"; break;
                case GameModifiers.Goo: s = "Tooltip_BoardModGoo"; break;
                case GameModifiers.Holes: s = "Tooltip_BoardModHoles"; break;
                case GameModifiers.Ice: s = "Tooltip_BoardModIce"; break;
                case GameModifiers.Move: s = "Tooltip_BoardModMove"; break;
                case GameModifiers.Rock: s = "Tooltip_BoardModRock"; break;
                case GameModifiers.Time: s = "Tooltip_BoardModTime"; break;
            }
            return s;
        }

        #endregion
    }
}
