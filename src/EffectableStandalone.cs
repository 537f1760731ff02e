using UnityEngine;

public class EffectableStandalone : Effectable
{
	#region Methods

	// Update is called once per frame
	void Update () 
	{
		// Effectable is only driven from here when no Entity calls its NewUpdate on its behalf.
		NewUpdate();
	}

	#endregion
}
