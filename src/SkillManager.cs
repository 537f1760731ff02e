using UnityEngine;
using System.Collections;
using Briteto;

/// <summary>
/// Screen-wide spell presentation: darkens the battle screen behind a spell cast (or a gold rush)
/// and keeps the casters drawn in front of the dark, and holds the time scale the game runs at,
/// which spells restore once their intro is over.
/// </summary>
public class SkillManager : MonoBehaviour
{
	public static SkillManager Instance { get; private set; }

	// A full-screen sprite faded in over the battle field.
	public SpriteRenderer m_screenFade;
	// Its darkest alpha.
	public float m_fadeAlpha = 0.6f;
	// The layer the casters are put on while the screen is dark (drawn by the front camera).
	public int m_frontLayer = 0;

	/// <summary>
	/// The game's time scale outside spell targetting.
	/// </summary>
	public float TimeScale
	{
		get;
		private set;
	}

	void Awake()
	{
		Instance = this;
		TimeScale = Time.timeScale;

		if (m_screenFade)
			m_screenFade.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		if (Instance == this)
			Instance = null;
	}

	/// <summary>
	/// Darkens the screen over fadeIn seconds, holds it, and brightens it again over fadeOut.
	/// </summary>
	public IEnumerator FadeScreen(float fadeIn, float hold, float fadeOut)
	{
		m_screenFade.gameObject.SetActive(true);

		yield return StartCoroutine(FadeAlpha(0.0f, m_fadeAlpha, fadeIn));
		yield return new WaitForSeconds(hold);
		yield return StartCoroutine(FadeAlpha(m_fadeAlpha, 0.0f, fadeOut));

		m_screenFade.gameObject.SetActive(false);
	}

	/// <summary>
	/// As FadeScreen, with the given objects lifted in front of the dark for the whole fade. They
	/// go back to the default layer afterwards, and their orderers sort them again.
	/// </summary>
	public IEnumerator FadeScreenObjectsInFront(GameObject[] objects, RenderLayerOrderer[] orderers, float fadeIn, float hold, float fadeOut)
	{
		for (int i = 0; i < objects.Length; i++)
		{
			if (objects[i])
				Helper.SetLayerRecursively(objects[i], m_frontLayer);
		}

		yield return StartCoroutine(FadeScreen(fadeIn, hold, fadeOut));

		for (int i = 0; i < objects.Length; i++)
		{
			if (objects[i])
				Helper.SetLayerRecursively(objects[i], GameManager.LAYER_ID_DEFAULT);
		}

		for (int i = 0; i < orderers.Length; i++)
		{
			// Setting the offset again makes the orderer sort on its next update.
			if (orderers[i])
				orderers[i].PositionOffset = orderers[i].PositionOffset;
		}
	}

	private IEnumerator FadeAlpha(float from, float to, float duration)
	{
		float t = 0.0f;
		Color c = m_screenFade.color;

		while (t < duration)
		{
			t += Time.deltaTime;
			c.a = Mathf.Lerp(from, to, Mathf.Clamp01(t / duration));
			m_screenFade.color = c;
			yield return null;
		}

		c.a = to;
		m_screenFade.color = c;
	}
}
