/*
 * Rotates its object about the z axis at m_baseSpeed degrees per second, raising that speed by
 * m_accumulate per second up to m_maxSpeed; Reset zeroes the rotation and restores the starting
 * speed.
 */
using UnityEngine;

public class Spin : MonoBehaviour {
	public float m_accumulate = 0;
	private float startBaseSpeed;
	public float m_baseSpeed=2;
	public float m_maxSpeed=2;

	// Use this for initialization
	void Start () {
		startBaseSpeed = m_baseSpeed;
	}
	
	// Update is called once per frame
	void Update () {
		if (m_baseSpeed < m_maxSpeed && m_accumulate > 0) 
		{
				m_baseSpeed += m_accumulate * Time.deltaTime;
			if(m_baseSpeed > m_maxSpeed){
				m_baseSpeed = m_maxSpeed;
			}
		}
		transform.eulerAngles += Vector3.forward * (m_baseSpeed * Time.deltaTime);
	}

	public void Reset()
	{
		transform.eulerAngles = Vector3.zero;
		m_baseSpeed = startBaseSpeed;
	}
}
