using UnityEngine;

/// <summary>
/// Restarts the effect every time the object is enabled: a positive m_emit gives a single burst of
/// that many particles, otherwise the system plays normally.
/// </summary>
public class ParticleSystemController : MonoBehaviour {
	public ParticleSystem m_particleSystem;
	public int m_emit = 1;
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	void OnEnable()
	{
		m_particleSystem.Clear();

		if( m_emit > 0 )
			m_particleSystem.Emit( m_emit );
		else
			m_particleSystem.Play();
	}
}
