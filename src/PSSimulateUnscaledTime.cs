using UnityEngine;

/// <summary>
/// Runs a particle system on unscaled time, so its particles keep moving while the game is paused
/// (Time.timeScale 0), as behind the medallion delivery popup.
/// </summary>
public class PSSimulateUnscaledTime : MonoBehaviour
{
	ParticleSystem m_particleSystem;

	void Awake()
	{
		m_particleSystem = GetComponentInChildren<ParticleSystem>();
	}

	void Update()
	{
		// The particles are advanced by hand by the real frame time; their own scaled update
		// stands still at time scale 0.
		m_particleSystem.Simulate( Time.unscaledDeltaTime, true, false );
	}

	/// <summary>
	/// Clears the particles and starts the effect again from its beginning.
	/// </summary>
	public void Restart()
	{
		m_particleSystem.Simulate( 0f, true, true );
		m_particleSystem.Play();
	}
}
