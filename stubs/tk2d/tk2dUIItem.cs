// Stand-in for Unity 2D Toolkit (tk2d): tk2dUIItem, a touchable UI item.
// A press is delivered as 2D Toolkit's UI manager does it: OnDown, then OnUp, then OnClick and
// OnClickUIItem. SimulateClick delivers it unconditionally (the game calls it); Click is the host's way in
// (the player's `click PATH`, tests) and, like a touch, reaches only an item the UI manager could hit.
using System;
using UnityEngine;

public class tk2dUIItem : MonoBehaviour
{
	[field: NonSerialized] public event Action OnDown;
	[field: NonSerialized] public event Action OnUp;
	[field: NonSerialized] public event Action OnClick;
	[field: NonSerialized] public event Action<tk2dUIItem> OnClickUIItem;

	// Names the item that also owns presses on this one (a scrollable area holding buttons). Presses
	// here come straight to the item, so nothing is passed on to the parent.
	public void ManuallySetParent(tk2dUIItem newParentUIItem)
	{
	}

	// The inspector's message on click: the method named is sent to the target object (a scene
	// button calling a script on another object).
	public GameObject sendMessageTarget;
	public string SendMessageOnClickMethodName = "";

	// A full press and release on the item.
	public void SimulateClick()
	{
		if (OnDown != null) OnDown();
		if (OnUp != null) OnUp();
		if (OnClick != null) OnClick();
		if (OnClickUIItem != null) OnClickUIItem(this);
		if (sendMessageTarget != null && SendMessageOnClickMethodName != "") sendMessageTarget.SendMessage(SendMessageOnClickMethodName);
	}

	// Host-facing: a tap on the item. Like a real touch it reaches the item only while its object is
	// active, the item enabled and its collider (if any) enabled; returns whether it did.
	public bool Click()
	{
		Collider hit = GetComponent<Collider>();
		if (!isActiveAndEnabled || (hit != null && !hit.enabled))
			return false;
		SimulateClick();
		return true;
	}

	public void ClearOnClickEvents()
	{
		OnClick = null;
	}

	public void ClearOnClickUIItemEvents()
	{
		OnClickUIItem = null;
	}
}
