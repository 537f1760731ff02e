/*
 * Turns game events, play time and daily launch counts into Google Play achievement progress, and
 * decides when to show a rate-us dialog. Start records today's launch count in PlayerPrefs,
 * localises the dialog text and fills two tables keyed by the same internal ids: one maps to the
 * platform id, the other chooses increment or unlock. Update checks timers every 60th frame. Every
 * frame it also drains each watched event queue for this instance and reports matches through
 * IncreaseAchievement, which sends nothing while the platform is disconnected. inBossBattle and
 * combosThisGame carry state from the BoardStart game-state event to WarStart.
 */
using UnityEngine;
using System.Collections.Generic;

using Briteto;

public class AchievementManager : MonoBehaviour
{
    /// <summary>
    /// Maps each internal key to its platform achievement id; a key missing here makes
    /// IncreaseAchievement throw on lookup.
    /// </summary>
    Dictionary<string, string> achievementTable = new Dictionary<string, string>();
    /// <summary>
    /// Per key, true sends an increment of the given amount, while false unlocks outright and
    /// ignores the amount.
    /// </summary>
    Dictionary<string, bool> achievementIncrement = new Dictionary<string, bool>();
    string rateTitle = "ui_rate_title";
    string rateText = "ui_rate_body";
    string rateUrl = "market://details?id=com.example.gemgame&hl=en";

    /// <summary>
    /// Set at BoardStart from whether the current battle is a prison battle, and read at WarStart.
    /// </summary>
    bool inBossBattle = false;
    /// <summary>
    /// Player combos since the last BoardStart; zero at WarStart in a prison battle earns ACH_010.
    /// </summary>
    int combosThisGame = 0;

    EventManager eventM;

    //Checker for rate us. -1 on checks, skip updates. 
    private int needsRate;
    // The sixth start of a day, recorded once the platform is connected.
    private bool addictPending;

    void Start()
    {
        // figure out instances of apps open
        string date = System.DateTime.Today.ToShortDateString(); ;

        // The same date as the stored one means another launch today, so the counter goes up. For
        // example, a stored count of 5 becomes 6 and sets the pending flag, and every later launch
        // that day sets it again.
        if (date == PlayerPrefs.GetString("lastDate", string.Empty))
        {
            int numOpens = PlayerPrefs.GetInt("appOpens", 0) + 1;
            PlayerPrefs.SetInt("appOpens", numOpens);
            if (numOpens >= 6)
            {
                addictPending = true;
            }
        }
        else
        {
            // The first launch on a new date resets the count to 1 and remembers the date.
            PlayerPrefs.SetString("lastDate", date);
            PlayerPrefs.SetInt("appOpens", 1);
        }

        eventM = EventManager.Instance;

        LocalisationManager language = LocalisationManager.Instance;

        // The fields start as localisation keys and are overwritten here with the translated text.
        rateTitle = language.GetString(rateTitle);
        rateText = language.GetString(rateText);

        // With the default of -1, Update's test currentTime >= needsRate passes as soon as the
        // server time is non-negative, so a first prompt depends only on session length and game
        // state.
        needsRate = PlayerPrefs.GetInt("needsRate", -1);

        //creates representation between implementation string identifiers and android box GUIDs
        achievementTable.Add("ACH_001", "YOUR_ACHIEVEMENT_ID_001");  // Easy Victory
        achievementTable.Add("ACH_002", "YOUR_ACHIEVEMENT_ID_002");  // Medium Victory
        achievementTable.Add("ACH_003", "YOUR_ACHIEVEMENT_ID_003");  // Hard Victory
        achievementTable.Add("ACH_004", "YOUR_ACHIEVEMENT_ID_004");  // Classmates
        achievementTable.Add("ACH_005", "YOUR_ACHIEVEMENT_ID_005");  // Down With Bad Design
        achievementTable.Add("ACH_006", "YOUR_ACHIEVEMENT_ID_006");  // Two Hours On
        achievementTable.Add("ACH_007", "YOUR_ACHIEVEMENT_ID_007");  // Two Days Play
        achievementTable.Add("ACH_008", "YOUR_ACHIEVEMENT_ID_008");  // Playing Addict
        achievementTable.Add("ACH_009", "YOUR_ACHIEVEMENT_ID_009");  // Ad Click
        achievementTable.Add("ACH_010", "YOUR_ACHIEVEMENT_ID_010");  // Clean Sweep
        achievementTable.Add("ACH_011", "YOUR_ACHIEVEMENT_ID_011");  // Fed Up
        achievementTable.Add("ACH_012", "YOUR_ACHIEVEMENT_ID_012");  // Magical Misfortune

        achievementIncrement.Add("ACH_001", true);  // Easy Victory
        achievementIncrement.Add("ACH_002", true);  // Medium Victory
        achievementIncrement.Add("ACH_003", true);  // Hard Victory
        achievementIncrement.Add("ACH_004", true);  // Classmates
        achievementIncrement.Add("ACH_005", true);  // Down With Bad Design
        achievementIncrement.Add("ACH_006", false);  // Two Hours On
        achievementIncrement.Add("ACH_007", false);  // Two Days Play
        achievementIncrement.Add("ACH_008", true);  // Playing Addict
        achievementIncrement.Add("ACH_009", false);  // Ad Click
        achievementIncrement.Add("ACH_010", false);  // Clean Sweep
        achievementIncrement.Add("ACH_011", false);  // Fed Up
        achievementIncrement.Add("ACH_012", false);  // Magical Misfortune

    }

    void IncreaseAchievement(string key, float value)
    {
        if (NetworkManager.Instance.PlatformConnected())
        {
            // Both lookups use the indexer, so the key must exist in both tables.
            string id = achievementTable[key];
            bool increment = achievementIncrement[key];

            if (increment)
            {
                // The float amount is truncated to int; for example, 1.9 sends 1.
                SA_Singleton<GooglePlayManager>.instance.IncrementAchievementById(id, (int)value);
            }
            else
            {
                SA_Singleton<GooglePlayManager>.instance.UnlockAchievementById(id);
            }
        }
    }

    void ShowRateUsPopup()
    {
        // The dialog reports its outcome to onRatePopUpClose.
        AndroidRateUsPopUp rateUs = AndroidRateUsPopUp.Create(rateTitle, rateText, rateUrl);
        rateUs.OnComplete += onRatePopUpClose;
    }

    void onRatePopUpClose(AndroidDialogResult result)
    {
        // Blocks further prompts for the rest of this session whatever the outcome.
        needsRate = 0;

        switch (result)
        {
            case AndroidDialogResult.REMIND:
                // Stores a future server time, and a later session waits until currentTime reaches
                // it.
                PlayerPrefs.SetInt("needsRate", NetworkManager.Instance.serverTime + 604800);
                // Remind Later
                break;
            case AndroidDialogResult.RATED:
            case AndroidDialogResult.DECLINED:
                // A stored 0 makes Update's needsRate != 0 test fail in every later session. Any
                // result not listed writes nothing, so the next session reloads the previously
                // stored value.
                PlayerPrefs.SetInt("needsRate", 0);
                // Never ask again
                break;
        }
    }

    void Update()
    {
        if(Time.frameCount % 60 == 0)
        {
            // Manage Events every 60 frames
            int currentTime = NetworkManager.Instance.serverTime + (int)NetworkManager.Instance.timeSinceServerTime;
            // unscaledTime counts seconds since startup regardless of time scale, so the prompt
            // needs 1800 of them and is skipped during the BattleGems state. Zeroing needsRate
            // before showing means at most one prompt per session.
            if (Time.unscaledTime >= 1800 && needsRate != 0 && currentTime >= needsRate && GameManager.Instance.GameState != GameManager.eState.BattleGems)
            {
                needsRate = 0;
                ShowRateUsPopup();
            }

            if (Time.unscaledTime >= 7200)//7200 (2 hours)
            {
                // Re-sent on every check once past the threshold; an unlock request ignores the
                // amount.
                IncreaseAchievement("ACH_006", 1);
            }

            // Total play time is stored per player id and compared against 60*60*48.
            if (PlayerPrefs.GetFloat(User.Instance.m_playerId + "_TotalPlayTime", 0) >= 60 * 60 * 48)
            {
                IncreaseAchievement("ACH_007", 1);
            }
        }

        // Checked every frame so the launch achievement goes out as soon as the platform connects;
        // clearing the flag sends it once per session.
        if (addictPending && NetworkManager.Instance.PlatformConnected())
        {
            addictPending = false;
            IncreaseAchievement("ACH_008", 1);
        }
        //Hero died checker
        while (eventM.HasEvent(eEvent.HeroDied, GetInstanceID()))
        {
            // Each loop drains every queued event of one type for this component before the next
            // type, so events arriving in the same frame are handled in this fixed type order.
            EventHeroDied heroDied = (EventHeroDied)eventM.NextEvent(eEvent.HeroDied, GetInstanceID());
            
            // Only heroes not controlled by the player count, and only when killed by spell
            // damage.
            if (heroDied.m_controller != UnitControl.Player)
            {
                if (heroDied.m_damage.m_type == DamageSource.Spell)
                {
                    IncreaseAchievement("ACH_012", 1);
                }
            }
        }
        //Tutorial Gate checker
        while (eventM.HasEvent(eEvent.GateBeat, GetInstanceID()))
        {
            EventGateBeat gateBeat = (EventGateBeat)eventM.NextEvent(eEvent.GateBeat, GetInstanceID());

            // Counts only while the viewed tutorial count is at most 30.
            if (TutorialManager.Instance.viewedTutorials <= 30)
            {
                IncreaseAchievement("ACH_009", 1);
            }
        }
        //Tapjerk checker
        while (eventM.HasEvent(eEvent.TapJerk, GetInstanceID()))
        {
            // Every TapJerk event counts; the event's contents are not inspected.
            EventTapJerk tapJerk = (EventTapJerk)eventM.NextEvent(eEvent.TapJerk, GetInstanceID());

            IncreaseAchievement("ACH_011", 1);
        }
        //Game State
        while (eventM.HasEvent(eEvent.GameState, GetInstanceID()))
        {
            EventGameState gameState = (EventGameState)eventM.NextEvent(eEvent.GameState, GetInstanceID());

            // Game-state events are drained before combo events. So a WarStart queued in the same
            // frame as player combos is judged before those combos are counted.
            switch (gameState.m_state)
            {
                case EventGameState.eGameState.BoardStart:
                    {
                        combosThisGame = 0;
                        
                        // Any non-prison battle clears the flag, so it never carries over from an
                        // earlier battle.
                        if (User.Instance.m_currentBattle.m_isPrison)
                        {
                            inBossBattle = true;
                        }
                        else
                        {
                            inBossBattle = false;
                        }
                    }break;

                case EventGameState.eGameState.WarStart:
                    {
                        // For example, a prison battle with no player combo before WarStart
                        // qualifies, while one combo makes combosThisGame 1 and it does not.
                        if (inBossBattle && combosThisGame <= 0)
                        {
                            IncreaseAchievement("ACH_010", 1);
                        }
                    }break;
            }
        }
        //Combo checker
        while (eventM.HasEvent(eEvent.GemCombo, GetInstanceID()))
        {
            EventGemCombo gemCombo = (EventGemCombo)eventM.NextEvent(eEvent.GemCombo, GetInstanceID());
            // Only player combos count toward both the counter and ACH_005.
            if (gemCombo.m_isPlayer)
            {
                combosThisGame++;
                IncreaseAchievement("ACH_005",1);
            }
        }
        //Unit Died Checker
        while (eventM.HasEvent(eEvent.UnitDied, GetInstanceID()))
        {
            EventUnitDied unitDied = (EventUnitDied)eventM.NextEvent(eEvent.UnitDied, GetInstanceID());
            // Each death of a unit not controlled by the player adds one to ACH_004.
            if (unitDied.m_control != UnitControl.Player)
            {
                IncreaseAchievement("ACH_004",1);
            }
        }
        //Battle Won Checker
        while (eventM.HasEvent(eEvent.BattleResult, GetInstanceID()))
        {
            EventBattleResult battleResult = (EventBattleResult)eventM.NextEvent(eEvent.BattleResult, GetInstanceID());
            if (battleResult.m_result == eResult.Won)
            {
                // A single win advances all three victory keys by one.
                IncreaseAchievement("ACH_001",1);
                IncreaseAchievement("ACH_002",1);
                IncreaseAchievement("ACH_003",1);
            }
        }
    }
}
