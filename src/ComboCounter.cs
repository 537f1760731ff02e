/*
 * Shows a combo count on a text mesh. Each AddCount increments the count and, if no pulse is
 * running, starts a coroutine that scales the text up, writes the new number at the peak and
 * scales it back down. Disable is deferred while a pulse runs, and Update completes it once the
 * coroutine counter drops to zero.
 */
using UnityEngine;
using System.Collections;

public class ComboCounter : MonoBehaviour {

	public tk2dTextMesh m_count;

	private int count;
	private int m_coroutines = 0;
	private bool m_pendingDisable = false;

    void Start()
    {
    }

	void Update(){
		if (m_coroutines <= 0 && m_pendingDisable){
			Disable ();
		}
	}

	public void AddCount(){
		if(gameObject.activeSelf) StartCoroutine (AddComboCount ());
	}

	public void Reset(){
		count = 0;
		m_count.text = count.ToString ();
	}

	public void Disable(){
		if (m_coroutines > 0) {
			m_pendingDisable = true;
		} else {
			m_pendingDisable = false;
			gameObject.SetActive (false);
			m_count.text = "0";
			count = 0;
		}
	}

	IEnumerator AddComboCount(){
		count++;
		// Increments made during a running pulse start no new animation; that pulse writes
		// whatever count holds when its growth phase ends.
		if(m_coroutines <= 0){
			m_coroutines++;
			Vector3 cScale = m_count.transform.localScale;
			Vector3 dScale = new Vector3(cScale.x * 2f, cScale.y * 1.6f, 0);
			float time = Time.time;
			float speed = 4f;
			bool loop = true;

			while(loop){
				float t = (Time.time - time) * speed;
				m_count.transform.localScale = Vector3.Lerp(cScale, dScale, t);
				if(t >= 1) loop = false;
				yield return new WaitForFixedUpdate();
			}
			
			m_count.text = count.ToString();

			loop = true;
			time = Time.time;
			while(loop){
				float t = (Time.time - time) * speed;
				m_count.transform.localScale = Vector3.Lerp(dScale, new Vector3(1f, 1f, 1f), t);
				if(t >= 1) loop = false;
				yield return new WaitForFixedUpdate();
			}
			m_count.transform.localScale = cScale;
			m_coroutines--;
		}
	}
}
