/*
 * A pooled corpse that, when clicked, grants one gold through the event manager and plays a
 * collect animation, unless it belongs to the player or was already collected. SetControl picks
 * the skull sprites by controller. Reset restores the scale and rotation captured in Awake so a
 * reused instance starts fresh.
 */
using UnityEngine;

[RequireComponent(typeof(PoolObject))]
public class Corpse : Entity, ICollectible {

	public UnitControl m_controller;

	public Sprite SkullTroll;
	public Sprite SkullHuman;
	public SpriteRenderer m_skull;
	public SpriteRenderer m_skullExtra;

	[SerializeField]
	private tk2dTextMesh goldLabel;

	protected PoolObject m_poolObject;

	private Vector3 c_scale = Vector3.zero;
	private bool collected = false;

	protected override void Awake (){
		base.Awake ();
		m_poolObject = GetComponent<PoolObject> ();
		// Captured once so Reset can undo scale changes made while the corpse is in use.
		c_scale = transform.localScale;

		GetComponent<OnClick> ().OnPress += Collect;
	}

	protected override void Start () {
	}


	public void SetControl(UnitControl newController){
		m_controller = newController;

		if (m_controller == UnitControl.Player) {
			m_skullExtra.enabled = false;
			m_skull.sprite = SkullHuman;
		} else {
			m_skullExtra.enabled = true;
			m_skull.sprite = SkullTroll;
		}
	}

	public void Reset(){
		transform.localScale = c_scale;
		transform.eulerAngles = Vector3.zero;
		collected = false;
	}

	public void Collect(){
		if (collected || m_controller == UnitControl.Player)
			return;

		collected = true;
		int rewardMod = 1;
		goldLabel.text = "+" + rewardMod;
		m_animator.Play ("Collect");
		GiveGold (rewardMod);

		// Mirrors the gold label when the corpse is flipped horizontally, so a negative parent
		// scale does not render the text backwards.
		if (transform.localScale.x < 0) {
			goldLabel.transform.localScale = new Vector3(-1, 1, 1);
		} else {
			goldLabel.transform.localScale = new Vector3(1, 1, 1);
		}
	}

	private void GiveGold(int toReward){
		Briteto.EventGoldAdd eventHandle = new Briteto.EventGoldAdd (toReward);
		m_eventManager.AddEvent(eventHandle.AsEvent);
	}

	private void Collected(){
		m_animator.Play ("Idle");
		m_poolObject.Return ();
	}

}
