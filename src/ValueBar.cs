using UnityEngine;
using System.Collections;

/// <summary>
/// A bar that shows a value out of a maximum (hero and boss health, unit attributes). The fill
/// (m_barValue) is scaled along x to the share of the maximum; a sliced fill sprite is sized
/// instead when one is set. The shown fill moves to a new value at m_fillSpeed (full bars per
/// second), or at once when the speed is 0.
/// </summary>
public class ValueBar : MonoBehaviour
{
	// The fill, scaled along x; it carries the fill sprite.
	public Transform m_barValue;
	// A sliced fill sprite, sized along x instead of scaled (attribute bars).
	public tk2dSlicedSprite m_slicedSpriteValue;
	public float m_fillSpeed = 2.0f;

	private float m_maxValue = 1.0f;
	private float m_value = 1.0f;
	private float m_shownFraction = 1.0f;
	private float c_fullScaleX = -1.0f;
	private float c_fullWidth = -1.0f;

	/// <summary>
	/// The value last set (the fill may still be moving towards it).
	/// </summary>
	public float CurrentValue
	{
		get { return m_value; }
	}

	/// <summary>
	/// True while the shown fill is still moving to the value.
	/// </summary>
	public bool IsFilling
	{
		get { return m_shownFraction != Fraction; }
	}

	/// <summary>
	/// Shows the value at once, ending the fill's move.
	/// </summary>
	public void FinishFill()
	{
		m_shownFraction = Fraction;
		ShowFraction(m_shownFraction);
	}

	/// <summary>
	/// Sets the maximum and fills the bar to it.
	/// </summary>
	public void Initialise(float in_maxValue)
	{
		m_maxValue = in_maxValue;
		m_value = in_maxValue;
		m_shownFraction = 1.0f;
		ShowFraction(m_shownFraction);
	}

	public void SetNewValue(float in_value)
	{
		m_value = Mathf.Clamp(in_value, 0.0f, m_maxValue);

		if (m_fillSpeed <= 0.0f || !gameObject.activeInHierarchy)
		{
			m_shownFraction = Fraction;
			ShowFraction(m_shownFraction);
		}
	}

	/// <summary>
	/// Shows or hides the bar, fading its sprites over fadeDuration seconds (at once for 0).
	/// </summary>
	public void SetVisible(bool visible, float fadeDuration = 0.0f)
	{
		StopAllCoroutines();

		if (visible)
		{
			gameObject.SetActive(true);
			if (fadeDuration > 0.0f)
				StartCoroutine(Fade(0.0f, 1.0f, fadeDuration, false));
			else
				SetAlpha(1.0f);
		}
		else
		{
			if (fadeDuration > 0.0f && gameObject.activeInHierarchy)
			{
				StartCoroutine(Fade(1.0f, 0.0f, fadeDuration, true));
			}
			else
			{
				SetAlpha(1.0f);
				gameObject.SetActive(false);
			}
		}
	}

	void Update()
	{
		float target = Fraction;

		if (m_shownFraction != target)
		{
			m_shownFraction = Mathf.MoveTowards(m_shownFraction, target, m_fillSpeed * Time.deltaTime);
			ShowFraction(m_shownFraction);
		}
	}

	private float Fraction
	{
		get { return m_maxValue > 0.0f ? m_value / m_maxValue : 0.0f; }
	}

	private void CacheFullSize()
	{
		if (m_barValue && c_fullScaleX < 0.0f)
			c_fullScaleX = m_barValue.localScale.x;
		if (m_slicedSpriteValue && c_fullWidth < 0.0f)
			c_fullWidth = m_slicedSpriteValue.dimensions.x;
	}

	private void ShowFraction(float fraction)
	{
		CacheFullSize();

		if (m_slicedSpriteValue)
		{
			Vector2 dim = m_slicedSpriteValue.dimensions;
			m_slicedSpriteValue.dimensions = new Vector2(c_fullWidth * fraction, dim.y);
		}
		else if (m_barValue)
		{
			Vector3 scale = m_barValue.localScale;
			m_barValue.localScale = new Vector3(c_fullScaleX * fraction, scale.y, scale.z);
		}
	}

	private IEnumerator Fade(float from, float to, float duration, bool hideAtEnd)
	{
		float t = 0.0f;

		while (t < duration)
		{
			t += Time.deltaTime;
			SetAlpha(Mathf.Lerp(from, to, Mathf.Clamp01(t / duration)));
			yield return null;
		}

		SetAlpha(to);

		if (hideAtEnd)
		{
			SetAlpha(1.0f);
			gameObject.SetActive(false);
		}
	}

	private void SetAlpha(float alpha)
	{
		foreach (tk2dBaseSprite sprite in GetComponentsInChildren<tk2dBaseSprite>(true))
		{
			Color c = sprite.color;
			c.a = alpha;
			sprite.color = c;
		}
	}
}
