using UnityEngine;

/// <summary>
/// A speech bubble over a unit (a taunt, or a boast after a kill): a random line of the unit's
/// side, shown for m_showTime seconds, after which the bubble goes back to the pool (a bubble
/// turned off with its unit goes back when it is next turned on).
/// </summary>
public class ChatBubble : MonoBehaviour
{
	public tk2dTextMesh m_text;
	public string[] m_humanLines = { "For the king!", "Charge!", "Hold the line!", "Is that all?" };
	public string[] m_trollLines = { "Smash!", "Grrraah!", "Puny humans!", "Me hungry!" };
	public float m_showTime = 2.0f;

	private UnitControl m_control = UnitControl.Player;
	private float m_hideTime = 0.0f;
	private bool m_showing = false;

	public void SetControl(UnitControl control)
	{
		m_control = control;
	}

	/// <summary>
	/// Picks a line and shows it; a bubble that found no unit (isValid false) shows nothing.
	/// </summary>
	public void Randomize(bool isValid)
	{
		if (!isValid)
			return;

		string[] lines = (m_control == UnitControl.Player) ? m_humanLines : m_trollLines;
		m_text.text = lines[Random.Range(0, lines.Length)];

		m_hideTime = Time.time + m_showTime;
		m_showing = true;
	}

	void Update()
	{
		if (m_showing && Time.time >= m_hideTime)
		{
			m_showing = false;
			GetComponent<PoolObject>().Return();
		}
	}
}
