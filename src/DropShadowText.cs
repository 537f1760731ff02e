using UnityEngine;

/// <summary>
/// A text with a drop shadow: two text meshes, the main one and a darker copy set behind it, that
/// always show the same string.
/// </summary>
public class DropShadowText : MonoBehaviour
{
	public tk2dTextMesh m_mainText;
	public tk2dTextMesh m_dropShadowText;

	public string text
	{
		get { return m_mainText.text; }
		set
		{
			m_mainText.text = value;
			m_mainText.Commit();
			m_dropShadowText.text = value;
			m_dropShadowText.Commit();
		}
	}
}
