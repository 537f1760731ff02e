using UnityEngine;
using Briteto;

/// <summary>
/// Base of the screens. Awake takes the managers, so a screen that overrides Start without calling
/// the base still has them; Start marks the screen initialised, and OnEnable/OnDisable use that to
/// leave out the set-up pass before Start.
/// </summary>
public class GameScreen : MonoBehaviour
{
	protected EventManager m_eventManager = null;
	protected GameManager m_gameManager = null;
	protected bool m_initialized = false;

	protected virtual void Awake()
	{
		m_eventManager = EventManager.Instance;
		m_gameManager = GameManager.Instance;
	}

	protected virtual void Start()
	{
		m_initialized = true;
	}

	protected virtual void OnEnable()
	{
	}

	protected virtual void OnDisable()
	{
	}
}
