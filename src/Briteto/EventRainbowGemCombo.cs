namespace Briteto
{
	/// <summary>
	/// A match made with rainbow gems.
	/// </summary>
	public class EventRainbowGemCombo : Event
	{
		public int m_rainbowCount;

		public EventRainbowGemCombo(int in_rainbowCount) : base(eEvent.RainbowGemCombo)
		{
			m_rainbowCount = in_rainbowCount;
		}
	}
}
