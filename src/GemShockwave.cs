using UnityEngine;

/// <summary>
/// The pooled blast of a 4 or 5 gem combo: a beam along the cleared row, the cleared column, or
/// both for the cross of a 5 combo. Its EffectReturn gives it back to the pool.
/// </summary>
public class GemShockwave : MonoBehaviour
{
    // The board casts 0 and 1 to Mode, so Horizontal and Vertical must stay first.
    public enum Mode
    {
        Horizontal,
        Vertical,
        Cross,
    }

    public GameObject m_horizontal;
    public GameObject m_vertical;

    private Mode m_mode = Mode.Horizontal;

    public void SetMode(Mode mode)
    {
        m_mode = mode;

        if (m_horizontal != null)
        {
            m_horizontal.SetActive(m_mode == Mode.Horizontal || m_mode == Mode.Cross);
        }

        if (m_vertical != null)
        {
            m_vertical.SetActive(m_mode == Mode.Vertical || m_mode == Mode.Cross);
        }
    }
}
