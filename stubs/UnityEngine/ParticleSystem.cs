// Plain stand-in for Unity's engine: ParticleSystem as a holder of its play state and particle count. Nothing
// is simulated or drawn.
namespace UnityEngine
{
	public partial class ParticleSystem : Component
	{
		[System.NonSerialized] bool m_playing;
		[System.NonSerialized] int m_particleCount;
		[System.NonSerialized] float m_time;

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_playing = true;
		}

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem ps in Systems(withChildren)) ps.m_playing = false;
		}

		public void Clear()
		{
			foreach (ParticleSystem ps in Systems(true)) ps.m_particleCount = 0;
		}

		public void Emit(int count)
		{
			m_particleCount += count;
		}

		// Fast-forwards by t seconds (from the start when restart); like Unity, leaves the system paused.
		public void Simulate(float t, bool withChildren, bool restart)
		{
			foreach (ParticleSystem ps in Systems(withChildren))
			{
				if (restart)
				{
					ps.m_time = 0f;
					ps.m_particleCount = 0;
				}
				ps.m_time += t;
				ps.m_playing = false;
			}
		}

		ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}
	}
}
