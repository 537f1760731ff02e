/*
 * Base button built on a tk2dUIItem. Awake finds the sprite, plain or sliced, and the text, and
 * caches their starting colours. Start hooks up the click handler and, when an atlas name is set,
 * down and up sprite swaps; Update then polls tutorial events to switch the collider off or on.
 * Enable restores the cached colours, DisableGreyOut greys the sprite, and a one-shot
 * m_ignoreDisable flag lets the next disable call be skipped. Resize is a coroutine that eases the
 * scale toward a target and is used by the scale methods and Animate.
 */
using UnityEngine;
using Briteto;
using System.Collections;

public class uiButton : uiObject
{
    /// <summary>
    /// True when the resolved sprite is a tk2dSlicedSprite; it decides which cached sprite Enable
    /// and GreyOut recolour.
    /// </summary>
    bool slicedSprite;

	public tk2dBaseSprite m_baseSprite;
	private tk2dSprite m_sprite;
	private tk2dSlicedSprite m_sliceSprite;

	public tk2dTextMesh m_btnText;
	public Renderer m_symbol;

	protected tk2dUIItem m_button = null;
	public tk2dUIItem Button { get { return m_button; } set { m_button = value; } }

	protected string m_prevSprite;

	protected EventManager m_eventManager = null; // event manager instance
	protected int m_instanceID = -1;
	public bool m_addDefaultEvents = true;

	protected bool m_active = false; // is this button active
	public string m_atlasName = string.Empty;
    public string m_onClickAudioEvent = "SFX/UI/Click";
    protected string m_spriteUpName = string.Empty;

	protected bool m_ignoreDisable = false;

    /// <summary>
    /// Colours read in Awake; Enable and ButtonUp restore these after greying or pressing.
    /// </summary>
    protected Color c_colour = Color.white;
    protected Color c_textColour = Color.white;

    protected override void Awake()
	{
		base.Awake();
		
		m_eventManager = EventManager.Instance;

		m_button = GetComponent<tk2dUIItem>();

		// With no sprite assigned, a plain tk2dSprite in the children is preferred over a sliced
		// one.
		if( m_baseSprite == null )
		{
			if( GetComponentInChildren<tk2dSprite>() != null )
			{
				m_sprite = GetComponentInChildren<tk2dSprite>();
                m_baseSprite = m_sprite;

            }else if( GetComponentInChildren<tk2dSlicedSprite>() != null )
			{
                slicedSprite = true;
				m_sliceSprite = GetComponentInChildren<tk2dSlicedSprite>();
                m_baseSprite = m_sliceSprite;
			}	
		}
		else
		{
			if( m_baseSprite.GetComponent<tk2dSprite>() != null )
			{
				m_sprite = m_baseSprite.GetComponent<tk2dSprite>();
			
			}else if( m_baseSprite.GetComponent<tk2dSlicedSprite>() != null )
			{
                slicedSprite = true;
				m_sliceSprite = m_baseSprite.GetComponent<tk2dSlicedSprite>();
			}	
		}

        // Whatever colour the sprite has when Awake runs becomes the colour Enable restores.
        if (m_baseSprite != null)
        {
            if (slicedSprite)
            {
                c_colour = m_sliceSprite.color;
            }
            else if (m_sprite != null)
            {
                c_colour = m_sprite.color;
            }
        }

        if (m_btnText == null)
        {
            m_btnText = GetComponentInChildren<tk2dTextMesh>();
        }

        if (m_btnText != null)
        {
            c_textColour = m_btnText.color;
        }
	}
	
	protected override void Start()
	{
        base.Start();

		m_instanceID = GetInstanceID();

		if( m_addDefaultEvents == true )
		{
			m_button.OnClick += ButtonClicked;

			// Down and up swaps need an atlas name; the idle sprite is then the atlas name plus
			// Idle.
			if( m_atlasName != string.Empty )
			{
                m_spriteUpName = "Idle";
				m_button.OnDown += ButtonDown;
				m_button.OnUp += ButtonUp;
			}
		}
	}
	
	protected virtual void Update()
	{
		// If the event manager was not available yet, Awake runs again and event polling waits
		// until the next frame.
		if( m_eventManager == null )
		{
			Awake();
			return;
		}
		
		UpdateEvents();
	}
	
	protected virtual void UpdateEvents()
	{
		while( m_eventManager.HasEvent( eEvent.TutorialShow, m_instanceID ))
		{
			m_eventManager.NextEvent( eEvent.TutorialShow, m_instanceID );
			
			Disable();
		}
		
		while( m_eventManager.HasEvent( eEvent.TutorialHide, m_instanceID ))
		{
			m_eventManager.NextEvent( eEvent.TutorialHide, m_instanceID );
			
			Enable();
		}
	}

	protected virtual void ButtonClicked()
	{
		PlayButtonClickSound(m_onClickAudioEvent);

		if( m_atlasName != string.Empty )
		{
			m_baseSprite.SetSprite( m_atlasName + m_spriteUpName );
		}
		
		if( m_symbol != null )
		{
			m_symbol.material.SetFloat( "_Bri", 0.0f );
		}
		
        if (m_btnText != null)
		{
			m_btnText.color = c_textColour;
		}
	}

	protected virtual void ButtonDown()
	{
        // Remembers the current sprite name so ButtonUp can put it back.
        m_prevSprite = m_baseSprite.CurrentSprite.name;

        if (m_atlasName != string.Empty)
        {
            m_baseSprite.SetSprite(m_atlasName + "Down");
        }

        if (m_symbol != null)
        {
            m_symbol.material.SetFloat("_Bri", 1.0f);
        }

        if (m_btnText != null)
        {
            m_btnText.color = Color.white;
        }
	}

	protected virtual void ButtonUp()
	{
        if (m_atlasName != string.Empty)
        {
            m_baseSprite.SetSprite(m_prevSprite);
        }

        if (m_symbol != null)
        {
            m_symbol.material.SetFloat("_Bri", 0.0f);
        }

        if (m_btnText != null)
		{
			m_btnText.color = c_textColour;
		}
	}

    /// <summary>
    /// Enables the button now and turns the next Disable, DisableGreyOut or DisableToScale call
    /// into a no-op that also clears the flag.
    /// </summary>
    public void IgnoreNextDisable()
	{
		Enable();
		m_ignoreDisable = true;
	}

	public override void Show()
	{
		m_active = true;	
		gameObject.SetActive( m_active );
	}
	
	public override void Hide()
	{
		m_active = false;
		gameObject.SetActive( m_active );
	}
	
	public virtual void Enable()
	{
		GetComponent<Collider>().enabled = true;

        if (slicedSprite)
        {
            if (m_sliceSprite != null)
            {
                m_sliceSprite.color = c_colour;
            }
        }
        else
        {
            if (m_sprite != null)
            {
                m_sprite.color = c_colour;
            }
        }
	}

	public virtual void EnableToScale( float scale = 1.0f )
	{
		Enable();

		StopAllCoroutines();
		StartCoroutine( Resize( scale ));
	}

	public virtual void Disable()
	{
		if( m_ignoreDisable == true )
		{
			m_ignoreDisable = false;
			return;
		}

		GetComponent<Collider>().enabled = false;
	}

	public virtual void DisableGreyOut()
	{
		if( m_ignoreDisable == true )
		{
			m_ignoreDisable = false;
			return;
		}

		GetComponent<Collider>().enabled = false;

        GreyOut();
	}

    public void GreyOut()
    {
        if (slicedSprite)
        {
            if (m_sliceSprite != null)
            {
                m_sliceSprite.color = Color.grey;
            }
        }
        else
        {
            if (m_sprite != null)
            {
                m_sprite.color = Color.grey;
            }
        }
    }

	public virtual void DisableToScale( float scale )
	{
		if( m_ignoreDisable == true )
		{
			m_ignoreDisable = false;
			return;
		}

		GetComponent<Collider>().enabled = false;

		StopAllCoroutines();
		StartCoroutine( Resize( scale ));
	}

	public virtual void Animate()
	{
		transform.localScale = new Vector3( 3.0f, 3.0f, 1.0f );
		StartCoroutine( Resize( 1.0f, AnimateFinished ));
	}

	public virtual void AnimateFinished()
	{

	}

	public virtual void ForceClick()
	{
		if( m_atlasName != string.Empty )
		{
			m_baseSprite.SetSprite( m_atlasName + m_spriteUpName );
		}
	}

	public virtual void ForceDown()
	{
		if( m_atlasName != string.Empty )
		{
			m_baseSprite.SetSprite( m_atlasName + "Down" );
		}
	}

	public virtual void Reset()
	{

	}
	
	public static void PlayButtonClickSound(string audioEventName = "SFX/UI/Click")
	{
		// An empty event name plays nothing.
		if( audioEventName != string.Empty )
		{
			EventAudio _event = new EventAudio( audioEventName );
			EventManager.Instance.AddEvent( _event.AsEvent );
		}
	}

	private IEnumerator Resize( float size, System.Action OnResizeFinish = null )
	{
		Vector3 _newScale = new Vector3( size, size, 1.0f );
		
		bool _loop = true;
		
		while( _loop == true )
		{	
			// Moves at 2 units per second. Animate, for example, goes from scale (3,3,1) to
			// (1,1,1), a distance of about 2.83, so it takes about 1.41 seconds.
			transform.localScale = Vector3.MoveTowards( transform.localScale, _newScale, Time.deltaTime * 2 );
			
			// The loop ends on exact equality, which MoveTowards reaches on its final step, and
			// only then does the finish callback run.
			if( transform.localScale == _newScale )
			{
				_loop = false;
			}
			else
			{
				yield return new WaitForEndOfFrame();
			}
		}

		if( OnResizeFinish != null )
		{
			OnResizeFinish();
		}
	}
}
