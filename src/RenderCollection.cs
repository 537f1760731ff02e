using UnityEngine;

/// <summary>
/// Holds a list of renderers set up in the inspector for other code to read.
/// </summary>
public class RenderCollection : MonoBehaviour {
	public Renderer[] m_renderers;

	// Use this for initialization
	void Start () {
	
	}
}
