using UnityEngine;

/// <summary>
/// The pooled "combo!" pop-up shown where a combo was made, with the running combo count. Its
/// EffectReturn gives it back to the pool.
/// </summary>
public class Effect_Combo : MonoBehaviour
{
    public tk2dTextMesh m_text;

    public void SetCombo(int combo)
    {
        m_text.text = combo.ToString();
    }
}
