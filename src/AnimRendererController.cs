using UnityEngine;

/// <summary>
/// Shows or hides an effect by turning its renderers and animators on and off, without
/// deactivating the object. Pooled effects kept by their user (the gem selection markers) stay
/// active and are only switched visible.
/// </summary>
public class AnimRendererController : MonoBehaviour
{
    private Renderer[] m_renderers;
    private Animator[] m_animators;

    void Awake()
    {
        m_renderers = GetComponentsInChildren<Renderer>(true);
        m_animators = GetComponentsInChildren<Animator>(true);
    }

    public void SetActive(bool active)
    {
        for (int i = 0; i < m_renderers.Length; i++)
        {
            m_renderers[i].enabled = active;
        }

        // Turning an animator off and on again starts its default state from the beginning.
        for (int i = 0; i < m_animators.Length; i++)
        {
            m_animators[i].enabled = active;
        }
    }
}
