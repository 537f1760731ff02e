/*
 * Shows a medallion delivery. Setup sizes a coin burst on the chest button from the amount and
 * disables the map. The chest's OnFinished runs Close, which plays the close animation and
 * re-enables the map. Destroying the object runs the stored callback.
 */
using UnityEngine;

public class uiPopupMedallionDelivery : MonoBehaviour 
{
	public uiChestButton	m_chestButton;

	public System.Action	m_onDestroyAction;

	public Animator			m_animator;

	[SerializeField]
	private tk2dTextMesh rewardReasonLabel;

	public float			m_durationPerHundredMedallions = 0.1f;

	private void OnDestroy()
	{
		if (m_onDestroyAction != null)
		{
			m_onDestroyAction();
		}
	}
	
	public void Setup( int numMedallions, string reason = "", System.Action onDestroy = null) 
	{
		int numCoins = 0;
		if (numMedallions > 10000)
		{
			// Integer division happens before scaling. With the default 0.1, 25000 gives 25 * 0.1
			// = 2.5, rounded up to 3, and amounts up to 19999 come out at the floor of 2.
			numCoins = Mathf.Max(Mathf.CeilToInt(numMedallions / 1000 * m_durationPerHundredMedallions), 2); 
		}
		else if (numMedallions > 2000)
		{
			// medium small
			numCoins = 7;
		}
		else if (numMedallions > 1000)
		{
			numCoins = 5;
		}
		else 
		{
			numCoins = 3;
		}

		rewardReasonLabel.text = reason;

		GameManager.BurstCoin fx = m_chestButton.m_burstCoinEffectData;

		fx.spawnDelay = 0;
		fx.numToSpawn = numCoins;
		fx.spawnOffsets	= new Vector4(-1.5f, 1.5f, -5f, 5f);
		fx.moveDelay = 0.5f;
		fx.destination = GameManager.Instance.m_playerInfo.m_medallionParent.transform.position;
		m_chestButton.m_burstCoinEffectData = fx;

		m_chestButton.m_value = numMedallions;
		m_chestButton.m_spawnAllCoinsAtOnce = true;
		// Duration grows with coin count; for example, 7 coins give 0.5 + 0.21 = 0.71.
		m_chestButton.m_duration = 0.5f + (0.03f * numCoins);

		// Both handlers are added with +=, so each further Setup call on the same instance adds
		// another callback and another Close.
		m_onDestroyAction += onDestroy;
		m_chestButton.OnFinished += Close;

		Briteto.EventManager.Instance.AddEvent(new Briteto.Event(Briteto.eEvent.ClosePopups));
		Briteto.EventManager.Instance.AddEvent(new Briteto.Event(Briteto.eEvent.MapDisable));
	}
	
	void Close()
	{
		m_chestButton.gameObject.SetActive(false);
		m_animator.Play("Close");
		Briteto.EventManager.Instance.AddEvent(new Briteto.Event(Briteto.eEvent.MapEnable));
		Briteto.EventManager.Instance.AddEvent(new Briteto.Event(Briteto.eEvent.RecieveMedallionsClosed));	
	}
}
