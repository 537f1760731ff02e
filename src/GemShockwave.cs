using UnityEngine;

/// <summary>
/// The pooled blast of a 4 or 5 gem combo: a beam along the cleared row, the cleared column, or
/// both for the cross of a 5 combo. Its EffectReturn gives it back to the pool.
/// </summary>
public class GemShockwave : MonoBehaviour
{
    public enum Mode
    {
        Horizontal,
        Vertical,
        Cross,
    }

    public GameObject m_horizontal;
    public GameObject m_vertical;

    public void SetMode(Mode mode)
    {
        m_horizontal.SetActive(mode == Mode.Horizontal || mode == Mode.Cross);
        m_vertical.SetActive(mode == Mode.Vertical || mode == Mode.Cross);
    }
}
