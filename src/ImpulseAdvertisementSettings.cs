using UnityEngine;
using Briteto;

/// <summary>
/// Tuning of the rewarded-ad offer made before a round ("impulse offer"). Chances are weights or
/// percentages out of 100; bonuses are per offer and are multiplied on every super offer.
/// It also puts the offer the board posts (EventImpulseAdPopup) in front of the player: accepting
/// shows the ad, whose result goes back to the board; declining tells the board so.
/// </summary>
public class ImpulseAdvertisementSettings : MonoBehaviour
{
    public static ImpulseAdvertisementSettings Instance { get; private set; }

    // No offer on battles whose id is not above this.
    public int m_noOffersOnNodesUnderThisId     = 5;
    // Percent chance that an offer appears before a round.
    public int m_chanceToAppearGemboard         = 25;

    // Weights of the five rewards.
    public int m_chanceToOfferExtraTimeMoves    = 20;
    public int m_chanceToOfferUnitBuffs         = 20;
    public int m_chanceToOfferGoldBuff          = 20;
    public int m_chanceToOfferAdditionalHero    = 20;
    public int m_chanceToOfferIncreaseUnitCap   = 20;

    // Every n-th offer is a super offer, its bonus multiplied. Must be above 0.
    public int m_offersBeforeSuperOffer         = 5;
    public int m_superOfferMultiplier           = 2;

    public int m_percentExtraTime               = 20;
    public int m_percentExtraMoves              = 20;
    public int m_unitBuffBonus                  = 1;
    public int m_goldMultiplierBonus            = 2;
    public int m_unitCapIncrease                = 2;
    public int m_numberOfHeroesSpawned          = 1;

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        Briteto.EventManager eventM = Briteto.EventManager.Instance;
        while (eventM.HasEvent(eEvent.ImpulseAdPopup, GetInstanceID()))
        {
            EventImpulseAdPopup offer = (EventImpulseAdPopup)eventM.NextEvent(eEvent.ImpulseAdPopup, GetInstanceID());
            System.Action<UnityAdsHelper.AdResult> onFinished = offer.m_onFinished;
            uiPopupMessage.CreatePopupMessage(offer.m_title, offer.m_message, new Vector3(0f, 0f, -45f),
                () => UnityAdsHelper.ShowAd(onFinished), offer.m_onDeclined);
        }
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
