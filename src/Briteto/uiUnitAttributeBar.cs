/*
 * Drives one attribute row of a unit stats panel. The row has a bar for the current value, a
 * depth-masked particle layer that matches it, a second bar previewing the next level's value, an
 * increase arrow and a "current/max" label. m_attribute chooses which Stats field is read.
 * UpdateBarValues scales all three bars to the class's maximum stat, fills them, and hides the
 * preview and arrow at UnitManager's MaxLevel. Initialise instead scales them to UnitManager's
 * global maxima.
 */
using UnityEngine;

namespace Briteto
{
    public class uiUnitAttributeBar : MonoBehaviour
    {
        /// <summary>
        /// Count matches no case in either switch, so a real attribute has to be assigned.
        /// </summary>
        public Attribute m_attribute = Attribute.Count;

        public ValueBar m_currentValueBar;
        public ValueBar m_nextValueBar;
        public ValueBarDepthMask m_particlesDepthMask;
        public GameObject m_increaseArrow;
        public DropShadowText m_dropShadowText;
        
        /// <summary>
        /// Upper end of the scale shared by all three bars; UpdateBarValues overwrites it with the
        /// class maximum.
        /// </summary>
        private float m_maxAttributeValue;

        private void Initialise()
        {
            UnitManager unitManager = UnitManager.Instance;

            // There is no default case, so an attribute outside these seven leaves
            // m_maxAttributeValue unchanged.
            switch (m_attribute)
            {
                case Attribute.Attack:
                {
                    m_maxAttributeValue = unitManager.MaxUnitAttack;
                }break;

                case Attribute.AttackSpeed:
                {
                    m_maxAttributeValue = unitManager.MaxUnitAttackSpeed;
                }break;

                case Attribute.Health:
                {
                    m_maxAttributeValue = unitManager.MaxUnitHealth;
                }break;

                case Attribute.MovementSpeed:
                {
                    m_maxAttributeValue = unitManager.MaxUnitMovement;
                }break;

                case Attribute.Range:
                {
                    m_maxAttributeValue = unitManager.MaxUnitRange;
                }break;

                case Attribute.Wisdom:
                {
                    m_maxAttributeValue = unitManager.MaxUnitWisdom;
                }break;

                case Attribute.Accuracy:
                {
                    m_maxAttributeValue = unitManager.MaxUnitAccuracy;
                }break;
            }

            // All three bars get the same maximum so their fills line up.
            m_currentValueBar.Initialise(m_maxAttributeValue);
            m_particlesDepthMask.Initialise(m_maxAttributeValue);
            m_nextValueBar.Initialise(m_maxAttributeValue);
        }

        public void UpdateBarValues(Stats maxClassStats, Stats curLevelClassStats, Stats nextLevelClassStats, bool isHero)
        {
            // These stay 0 for an unknown attribute, so the bars then show empty and the label
            // reads 0/0.
            float maxClassStatValue = 0;
            float curClassStatValue = 0;
            float nextClassStatValue = 0;

            switch (m_attribute)
            {
                case Attribute.Attack:
                {
                    maxClassStatValue = maxClassStats.m_attack;
                    curClassStatValue = curLevelClassStats.m_attack;
                    nextClassStatValue = nextLevelClassStats.m_attack;
                } break;

                case Attribute.AttackSpeed:
                {
                    // Attack speed and movement speed are read through their value members, unlike
                    // the plain numeric fields.
                    maxClassStatValue = maxClassStats.m_attackSpeed.value;
                    curClassStatValue = curLevelClassStats.m_attackSpeed.value;
                    nextClassStatValue = nextLevelClassStats.m_attackSpeed.value;
                } break;

                case Attribute.Health:
                {
                    maxClassStatValue = maxClassStats.m_health;
                    curClassStatValue = curLevelClassStats.m_health;
                    nextClassStatValue = nextLevelClassStats.m_health;
                } break;

                case Attribute.MovementSpeed:
                {
                    maxClassStatValue = maxClassStats.m_moveSpeed.value;
                    curClassStatValue = curLevelClassStats.m_moveSpeed.value;
                    nextClassStatValue = nextLevelClassStats.m_moveSpeed.value;
                } break;

                case Attribute.Range:
                {
                    maxClassStatValue = maxClassStats.m_attackDistance;
                    curClassStatValue = curLevelClassStats.m_attackDistance;
                    nextClassStatValue = nextLevelClassStats.m_attackDistance;
                } break;

                case Attribute.Wisdom:
                {
                    maxClassStatValue = maxClassStats.m_wisdom;
                    curClassStatValue = curLevelClassStats.m_wisdom;
                    nextClassStatValue = nextLevelClassStats.m_wisdom;
                } break;

                case Attribute.Accuracy:
                {
                    maxClassStatValue = maxClassStats.m_accuracy;
                    curClassStatValue = curLevelClassStats.m_accuracy;
                    nextClassStatValue = nextLevelClassStats.m_accuracy;
                } break;

                default:
                {
                    // After logging, the zero defaults flow through the rest of the method.
                    TDebug.LogError("Unknown Attribute enum: " + m_attribute.ToString());
                } break;
            }

            // The class maximum becomes the scale, so a full bar means the class's own top value
            // rather than the global one.
            m_maxAttributeValue = maxClassStatValue;

            // Re-initialised on every call because the maximum differs between classes.
            m_currentValueBar.Initialise(m_maxAttributeValue);
            m_particlesDepthMask.Initialise(m_maxAttributeValue);
            m_nextValueBar.Initialise(m_maxAttributeValue);

            // The sprite swap is skipped when the bar has no sliced sprite assigned.
            if(m_currentValueBar.m_slicedSpriteValue)
            {
                if(isHero)
                {
                    m_currentValueBar.m_slicedSpriteValue.SetSprite("Bar_ProgressionGold");
                }
                else
                {
                    m_currentValueBar.m_slicedSpriteValue.SetSprite("Bar_ProgressionUnit");
                }
            }
            
            // For example, current 12 with a class maximum of 40 reads 12/40.
            m_dropShadowText.text = curClassStatValue+"/"+maxClassStatValue;

            m_currentValueBar.SetNewValue(curClassStatValue);
            m_particlesDepthMask.SetNewValue(curClassStatValue);

            // At or above MaxLevel there is no next level to preview.
            if(curLevelClassStats.m_level >= UnitManager.Instance.MaxLevel)
            {
                // m_maxAttributeValue equals maxClassStatValue here, so the warning fires only
                // when the current value exceeds the class maximum.
                if (Mathf.Max(m_maxAttributeValue, maxClassStatValue, curClassStatValue) > m_maxAttributeValue)
                {
                    TDebug.LogWarning("m_maxAttributeValue (" + m_maxAttributeValue + ") is not the highest "
                        + m_attribute.ToString() + " stat!"
                        + "\nmaxClassStatValue: " + maxClassStatValue
                        + "\ncurStatValue: " + curClassStatValue
                    );
                }

                m_increaseArrow.SetActive(false);
                m_nextValueBar.gameObject.SetActive(false);
            }
            else
            {
                // Same check, extended to include the next level's value.
                if (Mathf.Max(m_maxAttributeValue, maxClassStatValue, curClassStatValue, nextClassStatValue) > m_maxAttributeValue)
                {
                    TDebug.LogWarning("m_maxAttributeValue (" + m_maxAttributeValue + ") is not the highest "
                        + m_attribute.ToString() + " stat!"
                        + "\nmaxClassStatValue: " + maxClassStatValue
                        + "\ncurStatValue: " + curClassStatValue
                        + "\nnextStatValue: " + nextClassStatValue
                    );
                }

                m_nextValueBar.gameObject.SetActive(true);
                m_nextValueBar.SetNewValue(nextClassStatValue);

                // Compares the values the bars report after SetNewValue, not the raw stats. For
                // example, 12 and 15 show the arrow, while 12 and 12 hide it.
                if(m_nextValueBar.CurrentValue != m_currentValueBar.CurrentValue)
                {
                    m_increaseArrow.SetActive(true);
                }
                else
                {
                    m_increaseArrow.SetActive(false);
                }
            }
        }

    };
}
