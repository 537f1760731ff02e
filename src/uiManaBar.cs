/*
 * Holds scene references to the mana bar's parts and publishes the most recently awakened instance
 * through a static property, so other code can reach them directly.
 */
using UnityEngine;

// just a wrapper to find the mana bar

public class uiManaBar : MonoBehaviour
{
    public GameObject m_manaHolder;
    public GameObject m_manaBar;
    public GameObject m_manaBar2;
    public GameObject m_manaBarBack;
    public GameObject m_manaBarShine;
    public GameObject m_manaBarCount;
    public GameObject m_manaBarCountBack;
    public GameObject m_manaBarParticle;
    public GameObject m_manaBarMask;

    public static uiManaBar Instance { get; private set; }

    ///////////////////
    /// MonoBehaviour

    private void Awake()
    {
        // Stays null until Awake runs; a later instance replaces an earlier one.
        Instance = this;
    }

    private void Start()
    {

    }



}
