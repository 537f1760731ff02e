/*
 * Registers a click handler on the tk2dUIItem in Awake and queues an EventTapJerk on the shared
 * EventManager at each click.
 */
using UnityEngine;
using Briteto;

public class TapJerk : MonoBehaviour {
	private EventManager eventM;

	void Awake()
	{
		GetComponent<tk2dUIItem>().OnClick+=JerkClicked;
	}

	// Use this for initialization
	void Start () {
		eventM = EventManager.Instance;
	}
	

	void JerkClicked(){
		eventM.AddEvent( new EventTapJerk() );
	}
}
