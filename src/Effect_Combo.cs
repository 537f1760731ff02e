using UnityEngine;

/// <summary>
/// The pooled "combo!" pop-up shown where a combo was made, with the running combo count. It goes
/// back to the pool after its life time.
/// </summary>
public class Effect_Combo : MonoBehaviour
{
    public tk2dTextMesh m_text;
    public float m_lifeTime = 1f;

    private float m_timer = 0f;

    public void SetCombo(int combo)
    {
        if (m_text != null)
        {
            m_text.text = combo.ToString();
        }

        m_timer = m_lifeTime;
    }

    void Update()
    {
        if (m_timer <= 0f)
        {
            return;
        }

        m_timer -= Time.deltaTime;
        if (m_timer <= 0f)
        {
            PoolManager.Instance.Return(gameObject);
        }
    }
}
