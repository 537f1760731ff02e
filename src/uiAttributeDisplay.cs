using UnityEngine;
using Briteto;

/// <summary>
/// The pop-up over a unit that has gained a fragment attribute: the attribute's icon, and its
/// sound when it has one. Its animation returns it to the pool.
/// </summary>
public class uiAttributeDisplay : MonoBehaviour
{
	public tk2dSprite m_icon;

	public void SetAttribute(Fragment.Attribute attribute)
	{
		string sprite = attribute.AsSprite();
		if (m_icon && sprite != string.Empty)
			m_icon.SetSprite(sprite);

		string sound = attribute.AsSoundEventName();
		if (sound != string.Empty)
		{
			EventAudio audio = new EventAudio(sound, transform);
			EventManager.Instance.AddEvent(audio.AsEvent);
		}
	}
}
