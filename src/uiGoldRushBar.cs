using UnityEngine;

/// <summary>
/// The gold rush banner beside the board. The board shows and hides it with the board, and turns
/// its gold rush look on when the army cap is reached.
/// </summary>
public class uiGoldRushBar : MonoBehaviour
{
    public static uiGoldRushBar Instance { get; private set; }

    public GameObject m_goldRush;   // shown while a gold rush runs
    public GameObject m_idle;       // shown otherwise

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void SetGoldRush(bool goldRush)
    {
        m_goldRush.SetActive(goldRush);
        m_idle.SetActive(!goldRush);
    }
}
