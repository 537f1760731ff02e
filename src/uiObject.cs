/*
 * Base behaviour for UI elements. Awake caches GameManager and can reparent the object under a
 * screen anchor, Start marks it initialized, and Show and Hide toggle the object.
 */
using UnityEngine;

public class uiObject : MonoBehaviour
{        
    public bool m_useAnchor;
    public tk2dBaseSprite.Anchor m_anchor;
    public Vector3 m_offset;
    protected bool m_intialized;
    protected GameManager m_gameManager;

    protected virtual void Awake()
    {
        m_gameManager = GameManager.Instance;

        Connect();
    }

    protected virtual void Start()
    {
        m_intialized = true;
    }

    private void Update()
    {        
    }

    /// <summary>
    /// With m_useAnchor set, the object moves under the GameManager anchor for m_anchor and is
    /// placed at m_offset relative to it. Because this runs in Awake, it happens before any Start.
    /// </summary>
    private void Connect()
    {
        if( m_useAnchor == true )
        {
            this.transform.parent = m_gameManager.Anchor(m_anchor);
            transform.localPosition = m_offset;
        }
    }


    public virtual void Load()
    {
    }

    public virtual void Save()
    {
    }

    public virtual void Show ()
    {
        gameObject.SetActive(true);
    }

    public virtual void Hide ()
    {
        gameObject.SetActive(false);
    }

}
