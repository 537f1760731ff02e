// Stand-in for Unity 2D Toolkit (tk2d): tk2dUIScrollableArea, a vertically scrolled list.
// Value (0..1) moves the content container up by that share of the length that does not fit.
using UnityEngine;

public class tk2dUIScrollableArea : MonoBehaviour
{
	// Set by the scene: the object holding the scrolled content, and the height that is seen.
	public GameObject contentContainer;
	public float VisibleAreaLength = 1f;

	public float ContentLength;

	float m_value;

	public float Value
	{
		get { return m_value; }
		set
		{
			m_value = Mathf.Clamp01(value);
			Vector3 p = contentContainer.transform.localPosition;
			p.y = m_value * Mathf.Max(0f, ContentLength - VisibleAreaLength);
			contentContainer.transform.localPosition = p;
		}
	}

	// Height from the top of the content container down to the lowest sprite below it.
	public float MeasureContentLength()
	{
		Transform content = contentContainer.transform;
		float top = content.position.y;
		float lowest = top;
		foreach (tk2dBaseSprite sprite in content.GetComponentsInChildren<tk2dBaseSprite>())
		{
			float bottom = sprite.transform.position.y - sprite.GetBounds().extents.y;
			if (bottom < lowest) lowest = bottom;
		}
		return top - lowest;
	}
}
