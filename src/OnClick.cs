/*
 * Raises OnPress when the left mouse button goes down at a point inside this object's
 * BoxCollider2D, converting the cursor position to world space through the main camera.
 */
using UnityEngine;

public class OnClick : MonoBehaviour
{
	private BoxCollider2D  m_collider;
    public delegate void PressedFunction();

    public event PressedFunction OnPress;

	// Use this for initialization
	void Awake ()
	{
		m_collider = GetComponent<BoxCollider2D> ();
	}

	void Start ()
	{
	    
	}
	
	// Update is called once per frame
	void Update ()
	{
       UpdatePress();
	}

	private void UpdatePress()
	{
		if (Input.GetMouseButtonDown(0)) 
		{
			Vector3 clickedPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
			// Drops z for the 2D overlap test.
			Vector2 touchPos = new Vector2(clickedPosition.x, clickedPosition.y);
			if (m_collider.OverlapPoint(touchPos)) 
			{
                if(OnPress != null)
                {
                    OnPress();
                }
			}
		}
	}
}
