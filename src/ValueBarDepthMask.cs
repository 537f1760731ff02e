using UnityEngine;

/// <summary>
/// A depth mask that hides the part of a bar's particles beyond the bar's value: the mask is slid
/// along x so that it starts where the filled part of the bar ends.
/// </summary>
public class ValueBarDepthMask : MonoBehaviour
{
	/// <summary>
	/// The mask object; at value 0 it sits at local x 0 and covers the whole bar.
	/// </summary>
	public Transform m_mask;

	/// <summary>
	/// The local length of the full bar, so a full value moves the mask this far.
	/// </summary>
	public float m_barLength = 1f;

	float m_maxValue = 1f;
	float m_currentValue;

	public void Initialise( float in_maxValue )
	{
		m_maxValue = in_maxValue;
		SetNewValue( m_currentValue );
	}

	public void SetNewValue( float in_value )
	{
		m_currentValue = Mathf.Clamp( in_value, 0f, m_maxValue );
		float fraction = m_maxValue > 0f ? m_currentValue / m_maxValue : 0f;

		Vector3 pos = m_mask.localPosition;
		pos.x = fraction * m_barLength;
		m_mask.localPosition = pos;
	}
}
