// Base class for all units and type that can be "harmed".

using UnityEngine;
using System.Collections.Generic;
using Briteto;

[RequireComponent (typeof(Effectable))]
public class Entity : MonoBehaviour 
{
	#region Variables

	#region – Inspector –

	// the sprite graphic
	public GameObject m_entity;

	/// <summary>
	/// RequireComponent guarantees an Effectable on this object, and Awake caches it here.
	/// </summary>
	protected Effectable m_effectable;

	// which direction the unit is facing
	public eDirection m_direction = eDirection.Right;

	// the GameObject which the parent for all of a unit's sprites
	// is often used for sorting purposes
	public Transform m_pivotCenter;
	
	#endregion

	#region – Public –

	#endregion

	#region – Protected –

	/// <summary>
	/// Holds the last vertical distance to the settings' top clamp, not a raw y position.
	/// </summary>
	protected float c_lastYPos = 0.0f;

	protected bool m_cleanup = false;
	protected bool m_exists = true;

	protected Animator m_animator;
	protected Settings m_settings;
	protected GameManager m_gameManager;
	protected EventManager m_eventManager;
	protected PoolManager m_poolManager;

	public RenderLayerOrderer m_spriteOrderer;

	protected List<GameObject> m_attachments = new List<GameObject>();

	// the position the entity is moving towards
	protected Vector2 m_destination = Vector2.zero;
	
	#endregion

	#endregion

	#region Methods

	#region – Public –

	/// <summary>
	/// Caches the Animator on first success, so the lookup on m_entity runs only until one is
	/// found.
	/// </summary>
	public bool AnimatorOnline
	{
		get 
		{
			if (m_animator != null)
				return true;

			if (m_entity == null)
			{
				return false;
			}
			else if (m_entity.GetComponent<Animator>() == null)
			{
				return false;
			}
			else
				m_animator = m_entity.GetComponent<Animator>();

			return true;
		}
	}

	public Color DefaultColor
	{
		get
		{
			// Unit is a Unity object, so this tests that it is assigned and not destroyed.
			if (Unit)
			{
				return Unit.Stats.m_colour;
			}
			return Color.white;
		}
	}

	public virtual Vector2 Destination
	{
		get 
		{
			return m_destination;
		}
		set
		{
			m_destination = value;
		}
	}
	
	public Animator Animator
	{
		get 
		{
			return m_animator;
		}
	}
	
	public Effectable Effectable
	{
		get 
		{
			return m_effectable;
		}
	}

	public Transform CenterPivot
	{
		get;
		protected set;
	}

	public Unit Unit
	{
		get;
		protected set;
	}

	public bool IsHero
	{
		get
		{
			return Hero != null;
		}
	}

	public Hero Hero
	{
		get;
		protected set;
	}
	
	public Boss Boss
	{
		get;
		protected set;
	}

	#endregion

	#region – Protected –

	// Use this for initialization
	protected virtual void Awake()
	{
		m_settings = Settings.Instance;
		m_gameManager = GameManager.Instance;
		m_eventManager = EventManager.Instance;
		m_poolManager = PoolManager.Instance;

		// Falls back to this GameObject only while no Unit has been assigned. Subclasses that set
		// their own properties before calling base.Awake can change which branch runs.
		if (m_entity == null && Unit == null)
		{
			// try the root object
			m_entity = gameObject;
		}

		if (m_entity != null)
		{
			CenterPivot = m_entity.transform;
			m_pivotCenter = m_entity.transform;
			m_animator = m_entity.GetComponent<Animator>();
		}

		m_effectable = GetComponent<Effectable>();

		if (m_spriteOrderer == null)
		{
			m_spriteOrderer = GetComponent<RenderLayerOrderer>();
		}
	}

	// Use this for initialization
	protected virtual void Start()
	{

	}
	
	// Update is called once per frame
	public virtual void NewUpdate()
	{
		// Layer sorting and sprite ordering run only every sixth frame, for example frames 0, 6
		// and 12. Effect updates below run every frame.
		if (Time.frameCount % 6 == 0)
		{
			UpdateLayers();

			if (m_spriteOrderer != null)
			{
				m_spriteOrderer.NewUpdate();
			}
		}

		// Effects advance only while the Effectable reports at least one active effect.
		if ((Effectable != null) && Effectable.Any)
		{
			Effectable.NewUpdate();
		}
	}

	public virtual bool CanCondition()
	{
		return true;
	}

	public virtual bool CanLayer()
	{
		return true;
	}

	public virtual void ChangeColour(Color in_c)
	{
		// check if we're skeleton rendered
		if (m_entity.GetComponent<Skeleton>() != null)
		{
			m_entity.GetComponent<Skeleton>().SetColour(in_c);
		}
		else
		{
			foreach (SpriteRenderer sprite in m_entity.transform.AllRenderers())
			{
				sprite.color = in_c;
			}
		}
	}

	public virtual void ResetColour()
	{
		// check if we're skeleton rendered
		if (m_entity.GetComponent<Skeleton>() != null)
		{
			m_entity.GetComponent<Skeleton>().SetColour(DefaultColor);
		}
		else
		{
			foreach (SpriteRenderer sprite in m_entity.transform.AllRenderers())
			{
				sprite.color = DefaultColor;
			}
		}
	}

	public void ChangeDirection(Skeleton skeleton = null)
	{
		if (m_entity == null)
			return;
		
		if (m_effectable != null && m_effectable.Disabled)
		{
			return;
		}
		
		m_direction = (m_direction == eDirection.Right) ? eDirection.Left : eDirection.Right;
		
		Vector3 rot = m_entity.transform.eulerAngles;
		// Adds 180 degrees around y and rounds the result. For example, 0 becomes 180 and 180
		// becomes 360, which turns the entity back to face the original way.
		m_entity.transform.eulerAngles = new Vector3(rot.x, (Mathf.Round(rot.y + 180)), rot.z);

		if (skeleton == null)
		{
			// With no skeleton passed in, the Unit's skeleton is preferred over the Hero's.
			if (Unit != null)
			{
				skeleton = Unit.m_skeleton;
			}
			else if (Hero != null)
			{
				skeleton = Hero.m_skeleton;
			}
		}

		skeleton.FlipSprites();
	}

	protected void ResetDirection(Skeleton skeleton = null)
	{
		if (skeleton == null)
		{
			if (Unit != null)
			{
				skeleton = Unit.m_skeleton;
			}
			else if (Hero != null)
			{
				skeleton = Hero.m_skeleton;
			}
		}
		
		skeleton.ResetSprites();
	}

	protected void MoveOffScreen()
	{
		transform.position = new Vector3(-10, 10, 0);
	}

	public void AddAttachment(GameObject newObject)
	{
		if (m_entity == null)
		{
			// With no m_entity to parent to, the object goes straight back to the pool and is not
			// tracked.
			m_poolManager.Return(newObject);
			return;
		}

		m_attachments.Add(newObject);
		newObject.transform.parent = m_entity.transform;
		Vector3 localPos = newObject.transform.localPosition;
		// Zeroes local z so the attachment sits at the entity's depth while keeping its x and y.
		newObject.transform.localPosition = new Vector3(localPos.x, localPos.y, 0.0f);
	}

	/// <summary>
	/// Returns every attachment to the pool and empties the list.
	/// </summary>
	public void RemoveAttachments()
	{
		for (int i = 0; i < m_attachments.Count; i++)
		{
			m_poolManager.Return(m_attachments[i]);
		}
		m_attachments.Clear();
	}

	protected virtual void UpdateLayers()
	{
		if (!CanLayer())
			return;

		Vector3 pos = m_pivotCenter.position;
		Vector3 localPos = m_pivotCenter.localPosition;

		if (m_settings.m_unitSorting)
		{
			// Depth comes from the distance to the top clamp line, and it is recomputed only when
			// that distance changes or the settings force a sort.
			float dist = Mathf.Abs(pos.y - m_settings.m_yClampTop);

			if (dist != c_lastYPos || m_settings.m_forceSort)
			{
				m_pivotCenter.localPosition = new Vector3(localPos.x , localPos.y, m_settings.SortLayer(pos, dist));
				c_lastYPos = dist;
			}
		}
		else
		{
			// With unit sorting off, local z is pinned to -0.1, and the position is written only
			// when z differs.
			if (localPos.z != -0.1f)
			{
				m_pivotCenter.localPosition = new Vector3(localPos.x, m_pivotCenter.localPosition.y, -0.1f);
			}
		}
	}
	
	#endregion

	#endregion
}
