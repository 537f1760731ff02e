/*
 * Drives the post-battle results screen as a per-frame state machine. A BattleResult event fills
 * in the banner, the objectives and the final gold. Update then reveals the objective stars and
 * counts up gold and medallions. After a win it also shows each unlocked hero, unit, fragment and
 * spell on trays spaced across m_rewardsHolder. SetResults must run before the BattleResult event
 * is read, because the event handler scales the stored amounts. The continue button first skips
 * every remaining step to its final look through SkipAnims, and once in Done it ends the battle by
 * posting a BattleEnd game-state event.
 */
using UnityEngine;
using Briteto;

public class BattleResultManager : MonoBehaviour {

	/// <summary>
	/// The order of these values is relied on: SkipAnims casts the current state to int and fills
	/// in each step that comes at or after it, so a new state must be inserted where its skip
	/// behaviour should fall.
	/// </summary>
	private enum VisualStates
	{
		SlideIn,

		CompleteObjectives,

        CollectGold,
        CollectMedallions,

		CheckForRewards,

        ShowHeroReward,
        ShowUnitReward,
        ShowFragmentReward,
        ShowSpellReward,

        /// <summary>
        /// Delay waits m_timeBetweenStates and then enters m_nextStateAfterDelay; ChangeState
        /// enters it in place of the requested state when delayState is true.
        /// </summary>
        Delay,

        Done,
	}

    /// <summary>
    /// Number of objective stars; m_stars and the battle's m_objectives are both indexed 0 to
    /// NUM_STARS - 1, so both need at least this many entries.
    /// </summary>
    private const int NUM_STARS = 3;

    // specific scene references
    public GameObject m_content;
    public GameObject m_rewardContent;
    public GameObject m_rewardsHolder;
    public GameObject m_rewardsTrayPrefab;
	public tk2dSprite m_spellSprite;
	public tk2dSprite m_fragmentSprite;
    public GameObject m_fragment;

    public DropShadowText m_tmResult;

    public DropShadowText m_goldText;
    public DropShadowText m_medallionText;
	public DropShadowText m_fragmentNameText;
	public DropShadowText m_heroNameText;
	public DropShadowText m_spellNameText;

	public tk2dBaseSprite m_sBannerMiddle;
	public tk2dSprite m_sBannerTipLeft;
	public tk2dSprite m_sBannerTipRight;
	public tk2dSlicedSprite m_sBackground;

    public UIObjective[] m_stars = new UIObjective[NUM_STARS];

    public tk2dUIItem m_btContinue;
	public GameObject m_medallionHolder;
	public GameObject m_goldHolder;

	public GameObject m_objectiveContainter;

    public Animator m_bannerAnimator;
    public Animator m_animator;

	/// <summary>
	/// Large unlock presentation; its OnFinish sets m_fullUnlock, which lets the hero and unit
	/// reward states go on to place their small tray.
	/// </summary>
	public uiUnlockBig m_unlockBig;

    // state information
    private VisualStates m_state = VisualStates.SlideIn;

	// cached references
	private eResult m_result = eResult.Quit;
	private Briteto.EventManager m_eventManager;
    private User m_user;
	private LocalisationManager m_localisation;

    // coroutine state
    private float m_timer = 0f;
    /// <summary>
    /// Next star to reveal in CompleteObjectives; it is only ever incremented, so the reveal runs
    /// once per screen.
    /// </summary>
    private int m_starIndex = 0;
	/// <summary>
	/// Added to 1.0 for each reward sting's pitch and raised by 0.1 after each sting, so three
	/// rewards play at pitches 1.0, 1.1 and 1.2.
	/// </summary>
	private float m_rewardStingPitch = 0;
    /// <summary>
    /// Running total shown while counting; it is shared by CollectGold and CollectMedallions and
    /// reset to 0 when either state is entered.
    /// </summary>
    private int m_goldMedallionCount = 0;

    // reward data
	private int m_goldToAward;
	private int m_fragmentGoldToAward;
	private int m_medallionsToAward;
	/// <summary>
	/// Number of rewards to lay out; SetNextRewardPosition uses it to centre the row of trays.
	/// </summary>
	private int m_numRewards = 0;
	/// <summary>
	/// Slot the next reward tray takes; SetNextRewardPosition reads it and then advances it.
	/// </summary>
	private int m_rewardIndex = 0;
    private int m_numCompletedObjectives = 0;

	public string m_victoryBannerSpriteName = "BannerPostBattle_Victory";
	public string m_victoryBannerTipSpriteName = "BannerPostBattle_Victory_Tip";
	public string m_defeatBannerSpriteName = "BannerPostBattle_Defeat";
	public string m_defeatBannerTipSpriteName = "BannerPostBattle_Defeat_Tip";

	// helpers
	public float m_timeBetweenStates = 1.0f;
	/// <summary>
	/// Target of the Delay state; it is read when Delay ends, or when SkipAnims works out how far
	/// the screen has got.
	/// </summary>
	private VisualStates m_nextStateAfterDelay = VisualStates.Done;
	/// <summary>
	/// Local position for the next reward tray inside m_rewardsHolder, updated by
	/// SetNextRewardPosition after each placement.
	/// </summary>
	private Vector3 m_rewardLocalPosition = Vector3.zero;

	// reward data
	private GemType m_fragmentType = GemType.Count;
	/// <summary>
	/// Filled together with m_fragmentType by CheckForRewards through User.FindFragment, and read
	/// by UpdateFragmentReward to pick the icon and label.
	/// </summary>
	private string m_fragmentName = string.Empty;
	private UnitClass m_heroAwarded = UnitClass.None;
	private UnitClass m_unitAwarded = UnitClass.None;
	private Spell m_spellUnlocked = Spell.None;

	/// <summary>
	/// Set while the rewards tray animation plays after the reward check. UnlockEntryAnimFinished
	/// clears it and starts the reward sequence, and SkipAnims skips the reward check while it is
	/// set.
	/// </summary>
	private bool m_checkRewardWait;
	/// <summary>
	/// Set by FullUnlockFin when m_unlockBig finishes; the hero and unit states consume it to move
	/// from the big unlock to placing the small tray.
	/// </summary>
	private bool m_fullUnlock;
	/// <summary>
	/// Most recently created pooled hero or unit model, which ContinueClicked hands back to
	/// PoolManager.
	/// </summary>
	private GameObject m_heroObject;

	private bool m_fragmentAwarded = false;

	private bool m_wonBattle;

	/// <summary>
	/// Set by Skip; UpdateState acts on it at its next run, so the skip work happens inside the
	/// normal frame update.
	/// </summary>
	private bool m_skip;

    // ************************************************************************************* //
    // UNITY EVENTS

    void Awake()
    {
        // register UI events
        m_btContinue.OnClick += Skip;

        // start hidden
        SetContent(false);
    }
	
	// Use this for initialization
	void Start () {
		
		// Singletons are cached here for use by Update and the event handlers.
		m_eventManager = Briteto.EventManager.Instance;
        m_user = User.Instance;
		m_localisation = LocalisationManager.Instance;

		// initialise the objective UI
		for (int i = 0; i < m_stars.Length; ++i)
		{
			// Each star starts with empty text and a half-transparent black tint, the same look
			// that marks an incomplete objective.
			m_stars[i].m_text.text = string.Empty;
			m_stars[i].m_star.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
		}

		// FullUnlockFin only sets a flag; the hero and unit reward states read it on a later
		// UpdateState.
		m_unlockBig.OnFinish += FullUnlockFin;
	}
	
	// Update is called once per frame
	void Update () {

        // Events are read before the state step, so a back press or a battle result received this
        // frame is already applied when the state machine runs.
        UpdateEvents();
        UpdateState();
	}

	void FullUnlockFin()
	{
		m_fullUnlock = true;
	}

    /// <summary>
    /// Shows or hides both content roots together, and runs the animator only while they are
    /// visible.
    /// </summary>
    public void SetContent(bool in_b)
    {
        m_content.SetActive(in_b);
        m_rewardContent.SetActive(in_b);

        // ensure animations are playing
        m_animator.enabled = in_b; 
    }

    /// <summary>
    /// Stores the base amounts only; the BattleResult handler in UpdateEvents later overwrites
    /// m_goldToAward with a scaled figure, so this has to be called before that event is handled.
    /// </summary>
    public void SetResults(int in_gold, int in_fragmentGold, int in_medallions)
    {
        m_goldToAward = in_gold;
        m_fragmentGoldToAward = in_fragmentGold;
        m_medallionsToAward = in_medallions;
    }

    // ************************************************************************************* //
    // PRIVATE

    private void UpdateEvents()
    {
        // The back button acts exactly like tapping continue, so it skips while the screen is
        // animating and leaves the screen once Done.
        while (m_eventManager.HasEvent(Briteto.eEvent.BackButtonPressed, GetInstanceID()))
        {
            m_eventManager.NextEvent(Briteto.eEvent.BackButtonPressed, GetInstanceID());
            m_btContinue.SimulateClick();
        }

        while (m_eventManager.HasEvent(Briteto.eEvent.BattleResult, GetInstanceID()))
        {
            Briteto.EventBattleResult _event = (Briteto.EventBattleResult)m_eventManager.NextEvent(Briteto.eEvent.BattleResult, GetInstanceID());
            m_result = _event.m_result;

            // set gold to win according to star and region count
            int numStars = m_user.m_stars + 1;
            // One is added to m_user.m_stars, so an m_stars of 0 still gives a multiplier of 1;
            // the region area enum is used as its integer value.
            int regionArea = (int)m_user.m_currentBattle.m_regionArea;

            // Worked example: base gold 10, fragment gold 5, region area 2 and m_stars 1 give (10
            // + 5) * 2 * 2 = 60; the product replaces m_goldToAward, so fragment gold is folded
            // into the single gold figure shown and awarded.
            int finalGoldToAward = (m_goldToAward + m_fragmentGoldToAward) * regionArea * numStars;
            m_goldToAward = finalGoldToAward;

            Battle currentBattle = m_user.m_currentBattle;

            // Gate battles show no objectives, and EntryAnimFinished sends them straight to
            // CollectGold.
            if (currentBattle.m_isGate)
            {
                m_objectiveContainter.SetActive(false);
            }
            else
            {
                // objectives
                m_objectiveContainter.SetActive(true);

                // All three stars get their final look here at once; CompleteObjectives later sets
                // the same values again, one star per interval, with a sound for each completed
                // objective.
                for (int i = 0; i < NUM_STARS; ++i)
                {
                    m_stars[i].m_text.text = currentBattle.m_objectives[i].GetString(currentBattle.m_id, i);
                    m_stars[i].m_star.gameObject.SetActive(true);
                    m_stars[i].m_icon.gameObject.SetActive(true);
                    m_stars[i].m_icon.SetSprite(currentBattle.m_objectives[i].GetIcon());

                    if (currentBattle.m_objectives[i].m_complete)
                    {
                        m_stars[i].m_star.color = Color.white;
                        m_stars[i].m_icon.color = Color.yellow;
                        m_stars[i].m_icon.GetComponent<Renderer>().material.SetFloat("_Bri", 0.75f);
                    }
                    else
                    {
                        m_stars[i].m_star.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
                        m_stars[i].m_icon.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
                        m_stars[i].m_icon.GetComponent<Renderer>().material.SetFloat("_Bri", 0f);
                    }
                }
            }

            

            // result
            switch (m_result)
            {               
                case eResult.Won:
                    {
						m_wonBattle = true;

                        m_tmResult.text = LocalisationManager.Instance.GetString("ui_title_victory");
						m_sBannerMiddle.SetSprite(m_victoryBannerSpriteName);
						m_sBannerTipLeft.SetSprite(m_victoryBannerTipSpriteName);
						m_sBannerTipRight.SetSprite(m_victoryBannerTipSpriteName);
						m_sBackground.SetSprite("SliceSprite_Panel_01");

						// A win adds rewardGold scaled by battle id + 1 and by region area; for
						// example, rewardGold 4, id 2 and region area 2 add 4 * 3 * 2 = 24, which
						// turns the earlier 60 into 84.
						int bonusGold = m_user.m_currentBattle.m_rewardGold * (m_user.m_currentBattle.m_id + 1) * regionArea;
                        m_goldToAward += bonusGold;

						// Gold and medallions are granted through events right away; the counting
						// states later only animate the displayed numbers.
						m_eventManager.AddEvent(new Briteto.EventGoldAdd(m_goldToAward).AsEvent);
                        
						m_eventManager.AddEvent(new Briteto.EventMedallionAdd(m_medallionsToAward, false).AsEvent);
				                        
					}
                    break;

                case eResult.Lost:
					{
						m_wonBattle = false;

                        m_tmResult.text = LocalisationManager.Instance.GetString("ui_title_defeat");
						m_sBannerMiddle.SetSprite(m_defeatBannerSpriteName);
						m_sBannerTipLeft.SetSprite(m_defeatBannerTipSpriteName);
						m_sBannerTipRight.SetSprite(m_defeatBannerTipSpriteName);
						m_sBackground.SetSprite("SliceSprite_Panel_03");

						// A loss grants the scaled gold without the victory bonus, plus the
						// medallions.
						m_eventManager.AddEvent(new Briteto.EventGoldAdd(m_goldToAward).AsEvent);

							m_eventManager.AddEvent(new Briteto.EventMedallionAdd(m_medallionsToAward, false).AsEvent);
					}
                    break;

                default:
                    // Any other result, such as eResult.Quit, only sets placeholder title text and
                    // grants nothing.
                    m_tmResult.text = "Default";
                    break;
            }
        }
    }

    /// <summary>
    /// Ends the slide-in: it enables the banner animator and, if no skip has moved the state on
    /// yet, starts the timed sequence.
    /// </summary>
    private void EntryAnimFinished()
    {
        // start battle result state machine
        if (m_bannerAnimator != null)
        {
            m_bannerAnimator.enabled = true;
        }

        // A tap during the entry has already skipped to the end.
        if (m_state != VisualStates.SlideIn)
            return;

        // set state
        m_timer = m_timeBetweenStates;
        // Because the timer is primed to a full interval just above, the first star appears one
        // interval later; gate battles have no objectives and go straight to counting gold.
        if (m_user.m_currentBattle.m_isGate)
            ChangeState(VisualStates.CollectGold);
        else
            ChangeState(VisualStates.CompleteObjectives);

    }

    /// <summary>
    /// Leaves the reward-check wait and always starts the reward sequence at ShowHeroReward, which
    /// passes straight on through NextRewardState when no hero was awarded. Nothing happens unless
    /// the wait flag is set, so a second call does nothing.
    /// </summary>
    private void UnlockEntryAnimFinished()
    {
        if (m_checkRewardWait)
        {
            m_checkRewardWait = false;
            ChangeState(VisualStates.ShowHeroReward);
        }
    }

    /// <summary>
    /// Switches state in three steps: stop the cascade sound when leaving a counting state, store
    /// the new state (or enter Delay with the new state queued), then run the entry work of
    /// whichever state was stored. Requesting the current state does nothing, which also keeps Done
    /// from subscribing ContinueClicked twice.
    /// </summary>
    private void ChangeState(VisualStates newState, bool delayState = false)
    {
		// ignore duplicates
		if (newState == m_state)
		{
			return;
		}

		switch (m_state)
		{
			case VisualStates.CollectGold:
			case VisualStates.CollectMedallions:
				Briteto.EventAudio audioStop = new Briteto.EventAudio("SFX/Coins/Cascade", Briteto.EventAudio.AudioAction.Stop);
				m_eventManager.AddEvent(audioStop.AsEvent);
				break;

		}
	
        // set state
        if (delayState)
        {
            m_nextStateAfterDelay = newState;
            m_state = VisualStates.Delay;
        }
        else
        {
            m_state = newState;
        }

        // state start
        switch (m_state)
        {
            // Entering Delay restarts the timer, so each delayed transition waits one full
            // m_timeBetweenStates.
            case VisualStates.Delay:
                m_timer = m_timeBetweenStates;
                break;

            case VisualStates.CompleteObjectives:
                m_numCompletedObjectives = 0;
                break;

            case VisualStates.CollectGold:
			{
				// The count restarts from 0, and the cascade sound plays until ChangeState stops
				// it on leaving this state.
				m_goldMedallionCount = 0;

				Briteto.EventAudio audio = new Briteto.EventAudio("SFX/Coins/Cascade", null);
				m_eventManager.AddEvent(audio.AsEvent);

				if ( m_goldHolder != null )
				{
					m_goldHolder.SetActive(true);
				}					
			}
                break;

            case VisualStates.CollectMedallions:
			{
				m_goldMedallionCount = 0;

				Briteto.EventAudio audio = new Briteto.EventAudio("SFX/Coins/Cascade", null);
				m_eventManager.AddEvent(audio.AsEvent);

				if ( m_medallionHolder != null )
				{
					m_medallionHolder.SetActive(true);
				}
					
			} 
                break;				

            case VisualStates.Done:
                // From here on a tap on the continue button ends the battle instead of skipping.
                m_btContinue.OnClick -= Skip;
                m_btContinue.OnClick += ContinueClicked;
                break;
            
            default:
                break;
        }
    }

    /// <summary>
    /// Runs one step of the current state and collects the requested next state and whether it
    /// should pass through Delay; ChangeState is called only when the state actually changes. A
    /// pending skip replaces the step for that frame.
    /// </summary>
    private void UpdateState()
    {
        // skip?
        if (m_skip)
        {
            SkipAnims();
            m_skip = false;
            return;
        }

        // state update
        VisualStates newState = m_state;
        bool delayNewState = false;

        switch (m_state)
        {
            case VisualStates.SlideIn:
                break;

            case VisualStates.CompleteObjectives:
                {
                    m_timer -= Time.deltaTime;

                    if (m_timer <= 0.0f)
                    {
                        // One star is revealed per interval; after the last one, the next expiry
                        // moves on to CollectGold without a Delay.
                        if (m_starIndex < NUM_STARS)
                        {
                            m_timer = m_timeBetweenStates;
                            Battle currentBattle = m_user.m_currentBattle;
                            m_stars[m_starIndex].m_text.text = currentBattle.m_objectives[m_starIndex].GetString(currentBattle.m_id, m_starIndex);
                            m_stars[m_starIndex].m_star.gameObject.SetActive(true);
                            m_stars[m_starIndex].m_icon.gameObject.SetActive(true);
                            m_stars[m_starIndex].m_icon.SetSprite(currentBattle.m_objectives[m_starIndex].GetIcon());

                            if (currentBattle.m_objectives[m_starIndex].m_complete)
                            {
								m_stars[m_starIndex].m_star.color = Color.white;
								m_numCompletedObjectives++; 

								m_eventManager.AddEvent(new Briteto.EventAudio("SFX/UI/PostBattleScreen/ObjectiveComplete"));

                                m_stars[m_starIndex].m_icon.GetComponent<Renderer>().material.SetFloat("_Bri", 0.75f);
                                m_stars[m_starIndex].m_icon.color = Color.yellow;
                            }
                            else
                            {
                                m_stars[m_starIndex].m_star.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
                                m_stars[m_starIndex].m_icon.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
                                m_stars[m_starIndex].m_icon.GetComponent<Renderer>().material.SetFloat("_Bri", 0f);
                            }

                            m_starIndex++;

                            // Cheers play only when the third star has just been shown and all
                            // three objectives were complete.
                            if (m_starIndex == NUM_STARS && m_numCompletedObjectives == NUM_STARS)
                            {
                                AudioManager.PlayArmyCheers(0.0f);
                            }
                        }
                        else
                        {
                            newState = VisualStates.CollectGold;
                        }
                    }
                }
                break;

            case VisualStates.CollectGold:
                {
                    // Adds ceil(total * deltaTime) each frame, so the count reaches the total in
                    // about one second whatever the amount; for example, 84 gold at deltaTime
                    // 0.016 adds 2 per frame. CeilToInt keeps each step at least 1 for any
                    // positive total, and a total of 0 finishes on the first frame.
                    m_goldMedallionCount += Mathf.CeilToInt(m_goldToAward * Time.deltaTime);

                    if (m_goldMedallionCount >= m_goldToAward)
                    {
                        // The count is clamped so the overshoot from the rounded-up step is never
                        // displayed.
                        m_goldMedallionCount = m_goldToAward;
                        newState = VisualStates.CollectMedallions;
                        delayNewState = true;
                    }

                    if (m_goldText != null)
                    {
                        m_goldText.text = m_goldMedallionCount.ToString("#,##0");
                    }
                }
                break;

            case VisualStates.CollectMedallions:
                {
                    m_goldMedallionCount += Mathf.CeilToInt(m_medallionsToAward * Time.deltaTime);

                    if (m_goldMedallionCount >= m_medallionsToAward)
                    {
                        m_goldMedallionCount = m_medallionsToAward;
                        // Only a win goes on to the reward check; a loss ends as soon as the
                        // medallions are counted.
                        if (m_result == eResult.Won)
                        {
                            newState = VisualStates.CheckForRewards;
                            delayNewState = true;
                        }
                        else
                        {
                            newState = VisualStates.Done;
                        }
                    }

                    if (m_medallionText != null)
                    {
                        m_medallionText.text = m_goldMedallionCount.ToString("#,##0");
                    }
                }
                break;
			case VisualStates.CheckForRewards:
            {
				// The state stays put while the rewards tray animation runs;
				// UnlockEntryAnimFinished ends the wait.
				if(m_checkRewardWait)
				{
					// wait
				}
				else
				{
					// check for fragment and units awarded
					if (m_wonBattle)
					{
						// CheckForRewards also unlocks the rewards on the user and queues a save.
						CheckForRewards(out m_fragmentAwarded, out m_heroAwarded, out m_spellUnlocked, out m_unitAwarded);
					}
					// When there is any reward, the ShowRewards animation plays and the wait flag
					// is set. newState stays CheckForRewards, so no ChangeState call follows here.
					if(m_fragmentAwarded || m_heroAwarded != UnitClass.None || m_spellUnlocked != Spell.None || m_unitAwarded != UnitClass.None)
                    {
                        m_animator.Play("ShowRewards");
						m_checkRewardWait = true;
                        delayNewState = true;
                        m_rewardIndex = 0;

                        // The rewards are counted so that SetNextRewardPosition can centre the
                        // trays; the call below places slot 0.
                        m_numRewards = 0;
                        m_numRewards += m_fragmentAwarded ? 1 : 0;
                        m_numRewards += (m_heroAwarded != UnitClass.None ? 1 : 0);
                        m_numRewards += (m_spellUnlocked != Spell.None ? 1 : 0);
                        m_numRewards += (m_unitAwarded != UnitClass.None ? 1 : 0);

                        SetNextRewardPosition();
                    }
                    else
                    {
                        newState = VisualStates.Done;
                    }
				}
            }
				break;
			case VisualStates.Delay:
				{
					m_timer -= Time.deltaTime;

					if (m_timer <= 0.0f)
					{
						newState = m_nextStateAfterDelay;
					}
				}
				break;

			case VisualStates.ShowHeroReward:
                if (m_heroAwarded != UnitClass.None)
                {	

					// Until FullUnlockFin sets m_fullUnlock, this state stays put and keeps
					// calling Show; once the flag is set, it is consumed and the small tray is
					// built.
					if(!m_fullUnlock){

						m_unlockBig.Show(m_heroAwarded, true, false);

					}else{
										
						m_fullUnlock = false;

	                    CreateClassReward(m_rewardsHolder.transform, m_rewardLocalPosition, m_heroAwarded, true);
	                    // Clearing the hero before NextRewardState marks it as shown for SkipAnims
	                    // and for the any-reward checks.
	                    m_heroAwarded = UnitClass.None;

						Briteto.EventAudio audio = new Briteto.EventAudio("SFX/Stings/PostBattleReward");
						AudioParams p = new AudioParams();
						p.m_pitch = 1f + m_rewardStingPitch;
						audio.m_overrideParams = p;
						m_eventManager.AddEvent(audio.AsEvent);
						m_rewardStingPitch += 0.1f;
	
						SetNextRewardPosition();
	
						m_timer = m_timeBetweenStates;
						newState = NextRewardState();
						// The next reward state waits one interval only if another reward is still
						// pending; otherwise Done is entered at once.
						delayNewState = m_fragmentAwarded || m_spellUnlocked != Spell.None || m_unitAwarded != UnitClass.None;
					}
                }
                else
                {
                    newState = NextRewardState();
                    delayNewState = m_fragmentAwarded || m_spellUnlocked != Spell.None || m_unitAwarded != UnitClass.None;
                }
                break;

            case VisualStates.ShowUnitReward:
                if (m_unitAwarded != UnitClass.None)
                {
                    if(!m_fullUnlock)
                    {
                        m_unlockBig.Show(m_unitAwarded, false, false);
                    }
                    else
                    {
                        m_fullUnlock = false;

                        CreateClassReward(m_rewardsHolder.transform, m_rewardLocalPosition, m_unitAwarded, false);
                        m_unitAwarded = UnitClass.None;

                        Briteto.EventAudio audio = new Briteto.EventAudio("SFX/Stings/PostBattleReward");
                        AudioParams p = new AudioParams();
                        p.m_pitch = 1f + m_rewardStingPitch;
                        audio.m_overrideParams = p;
                        m_eventManager.AddEvent(audio.AsEvent);
                        m_rewardStingPitch += 0.1f;

                        m_timer = m_timeBetweenStates;
                        newState = NextRewardState();
                        // Only a following reward moves the slot on and waits an interval; Done is
                        // entered at once.
                        if (newState != VisualStates.Done)
                        {
                            SetNextRewardPosition();
                            delayNewState = true;
                        }
                    }
                }
                else
                {
                    newState = NextRewardState();
                    if (newState != VisualStates.Done)
                    {
                        SetNextRewardPosition();
                        delayNewState = true;
                    }
                }
                break;

            case VisualStates.ShowFragmentReward:
                {
                    // The fragment is shown within a single frame, with no big unlock step;
                    // UpdateFragmentReward clears m_fragmentAwarded.
                    m_fragment.SetActive(true);
                    UpdateFragmentReward(m_rewardsHolder.transform, m_rewardLocalPosition);

                    Briteto.EventAudio audio = new Briteto.EventAudio("SFX/Stings/PostBattleReward");
                    AudioParams p = new AudioParams();
                    p.m_pitch = 1f + m_rewardStingPitch;
                    audio.m_overrideParams = p;
                    m_eventManager.AddEvent(audio.AsEvent);
                    m_rewardStingPitch += 0.1f;

                    newState = NextRewardState();
                    if (newState != VisualStates.Done)
                    {
                        SetNextRewardPosition();
                        delayNewState = true;
                    }
                }
				break;

            case VisualStates.ShowSpellReward:
                {
                    UpdateSpellReward(m_rewardsHolder.transform, m_rewardLocalPosition);

                    Briteto.EventAudio audio = new Briteto.EventAudio("SFX/Stings/PostBattleReward");
                    AudioParams p = new AudioParams();
                    p.m_pitch = 1f + m_rewardStingPitch;
                    audio.m_overrideParams = p;
                    m_eventManager.AddEvent(audio.AsEvent);
                    m_rewardStingPitch += 0.1f;

                    // The spell always comes last in the order, so this goes straight to Done.
                    newState = VisualStates.Done;
                }
                break;
        }

        // exit
        if (newState != m_state)
        {
            ChangeState(newState, delayNewState);
        }
    }

    /// <summary>
    /// Gives the state after the current reward state in the fixed order hero, unit, fragment,
    /// spell, Done, skipping any reward that is not pending. It reads the reward fields as they are
    /// at the call, so the reward just shown must already be cleared or must sit behind the current
    /// state in that order. Called from any non-reward state, it returns Done.
    /// </summary>
    private VisualStates NextRewardState()
    {
        VisualStates newState = VisualStates.Done;

        switch (m_state)
        {
            case VisualStates.ShowHeroReward:
                if (m_unitAwarded != UnitClass.None)
                {
                    newState = VisualStates.ShowUnitReward;
                }
                else if (m_fragmentAwarded)
                {
                    newState = VisualStates.ShowFragmentReward;
                }
                else
                {
                    newState = m_spellUnlocked != Spell.None ? VisualStates.ShowSpellReward : VisualStates.Done;
                }
                break;

            case VisualStates.ShowUnitReward:
                if (m_fragmentAwarded)
                {
                    newState = VisualStates.ShowFragmentReward;
                }
                else
                {
                    newState = m_spellUnlocked != Spell.None ? VisualStates.ShowSpellReward : VisualStates.Done;
                }
                break;

            case VisualStates.ShowFragmentReward:
                if (m_spellUnlocked != Spell.None)
                {
                    newState = VisualStates.ShowSpellReward;
                }
                else
                {
                    newState = VisualStates.Done;
                }
                break;

            case VisualStates.ShowSpellReward:
                newState = VisualStates.Done;
                break;

            default:
                break;
        }

        return newState;
    }

    /// <summary>
    /// Works out which rewards this win grants and records the unlocks on the user. The fragment
    /// comes from User.FindFragment; the hero and unit count only if they are below UnitClass.Count
    /// and have level 0; the spell counts only if it is not already unlocked. The callers pass the
    /// fields themselves as out arguments, so m_heroAwarded and m_unitAwarded read below already
    /// hold the filtered values. A save is queued whether or not anything was unlocked.
    /// </summary>
    private void CheckForRewards(out bool fragmentAwarded, out UnitClass heroAwarded, out Spell spellAwarded, out UnitClass unitAwarded)
	{
		fragmentAwarded = m_user.FindFragment(out m_fragmentType, out m_fragmentName);

		heroAwarded = m_user.m_currentBattle.m_heroUnlock;
		heroAwarded = (heroAwarded < UnitClass.Count && (m_user.HeroToLevel(heroAwarded) == 0 )) ? heroAwarded : UnitClass.None;

        unitAwarded = m_user.m_currentBattle.m_unitUnlock;
        unitAwarded = (unitAwarded < UnitClass.Count && (m_user.ClassToLevel(unitAwarded) == 0 ))? unitAwarded : UnitClass.None;

        spellAwarded = m_user.m_currentBattle.m_spellUnlock;
        spellAwarded = (m_user.IsSpellUnlocked(spellAwarded) ? Spell.None : spellAwarded);

        // The hero is unlocked here only in prison battles; in other battles it is still shown on
        // the screen.
        if (m_user.m_currentBattle.m_isPrison)
        {
            if (heroAwarded != UnitClass.None)
            {
                m_user.UnlockHero(m_heroAwarded);
            }
            

        }
        if (spellAwarded != Spell.None)
        {
            m_user.UnlockSpell(spellAwarded);
        }
        if (m_unitAwarded != UnitClass.None)
        {
            m_user.UnlockUnit(m_unitAwarded);
        }
                
        m_user.QueueSave();
        m_user.m_canSave = true;

    }

    /// <summary>
    /// Builds a tray for a hero or a unit: it takes a model from PoolManager, sets up its visuals
    /// as a player unit, parents it to a new tray and adds the name label. If the pool returns no
    /// model, no tray is made.
    /// </summary>
    private void CreateClassReward(Transform parent, Vector3 localPosition, UnitClass heroAwarded, bool isHero, bool playAnim = true)
    {
        m_heroObject = PoolManager.Instance.GetModel(heroAwarded, isHero);
        if (m_heroObject)
        {
            Transform t = CreateRewardBackground(parent, localPosition, "HeroRewardParentTray");

            Stats stats = new Stats();
            stats.m_control = UnitControl.Player;
            stats.m_class = heroAwarded;

            Skeleton skeleton = m_heroObject.GetComponent<Skeleton>();
            skeleton.SetupVisuals(stats, m_heroObject.transform, GameManager.SORTING_LAYER_ID_DEFAULT, isHero, false);


            Transform heroTransform = m_heroObject.transform;
            heroTransform.parent = t;

            // Offset of the model inside the tray; the name label sits lower, at y -1.2.
            heroTransform.localPosition = new Vector3(0, -1, -0.3f);

            if (playAnim)
            {
                Vector3 originalScale = skeleton.OriginalScale;
                heroTransform.localScale = Vector3.zero;
                // The model starts at zero scale and bounces through a size 0.3 larger on x and y
                // before settling at its original scale.
                StartCoroutine(CoroutineManager.Instance.Bounce(heroTransform, new Vector3(originalScale.x + 0.3f, originalScale.y + 0.3f, originalScale.z), originalScale, 0.2f, 0.08f));
            }

            // name
            if (m_heroNameText != null)
            {
                // Heroes use their hero name and units their class name.
                string name = isHero ? heroAwarded.AsHeroNameString() : heroAwarded.AsString();
                SetRewardText(m_heroNameText, t, name);
            }
        }
    }

    /// <summary>
    /// Moves the single fragment object into a new tray, picks the icon by gem colour and labels
    /// it. A missing fragment object skips everything, including clearing the awarded flag.
    /// </summary>
    private void UpdateFragmentReward(Transform parent, Vector3 localPosition, bool playAnim = true)
    {
        if (m_fragment == null)
        {
            return;
        }

        Transform t = CreateRewardBackground(parent, localPosition, "FragmentRewardParent");
        // Rainbow uses the white icon and Destructible the black one; any other type keeps
        // whatever sprite is already set.
        switch (m_fragmentType)
        {
            case GemType.Red: m_fragmentSprite.SetSprite("Icon_Fragment_Red"); break;
            case GemType.Green: m_fragmentSprite.SetSprite("Icon_Fragment_Green"); break;
            case GemType.Blue: m_fragmentSprite.SetSprite("Icon_Fragment_Blue"); break;
            case GemType.Orange: m_fragmentSprite.SetSprite("Icon_Fragment_Orange"); break;
            case GemType.Yellow: m_fragmentSprite.SetSprite("Icon_Fragment_Yellow"); break;
            case GemType.Purple: m_fragmentSprite.SetSprite("Icon_Fragment_Purple"); break;
            case GemType.Rainbow: m_fragmentSprite.SetSprite("Icon_Fragment_White"); break;
            case GemType.Destructible: m_fragmentSprite.SetSprite("Icon_Fragment_Black"); break;
        }

        m_fragment.transform.parent = t;
        m_fragment.transform.localPosition = new Vector3(0, 0, -0.1f);
        m_fragmentSprite.transform.localPosition = new Vector3(0, 0, -0.2f);

        // Only the inner sprite bounces; the frame is set to full size either way.
        if (playAnim)
        {
            m_fragment.transform.localScale = Vector3.one;
            m_fragmentSprite.transform.localScale = Vector3.zero;
            StartCoroutine(CoroutineManager.Instance.Bounce(m_fragmentSprite.transform, new Vector3(1.3f, 1.3f, 1.0f), Vector3.one, 0.2f, 0.08f));
        }
        else
        {
            m_fragment.transform.localScale = Vector3.one;
        }              

        if (m_fragmentNameText != null)
        {
            SetRewardText(m_fragmentNameText, t, m_fragmentName);
        }

        // Clearing the flag marks the fragment as shown for NextRewardState and SkipAnims.
        m_fragmentAwarded = false;
    }

    /// <summary>
    /// Works like UpdateFragmentReward but for the single spell sprite. m_spellUnlocked is cleared
    /// at the end even when no sprite or tray was made, so the spell is not shown again.
    /// </summary>
    private void UpdateSpellReward(Transform parent, Vector3 localPosition, bool playAnim = true)
    {
        if (m_spellSprite != null)
        {
            Transform t = CreateRewardBackground(parent, localPosition, "SpellRewardParent");
            if (t == null)
            {
                return;
            }

            m_spellSprite.gameObject.SetActive(true);
            m_spellSprite.transform.parent = t;
            m_spellSprite.transform.localPosition = new Vector3(0, 0, -0.3f);

            m_spellSprite.SetSprite(m_spellUnlocked.AsSpriteName());

            if (playAnim)
            {
                m_spellSprite.transform.localScale = Vector3.zero;
                StartCoroutine(CoroutineManager.Instance.Bounce(m_spellSprite.transform, new Vector3(1.2f, 1.2f, 1.0f), Vector3.one, 0.2f, 0.08f));
            }

            // spell name
            if (m_spellNameText != null)
            {
                // For a spell whose localisation string is X, the name is looked up under the key
                // ui_X_name.
                string spellKey = "ui_" + m_spellUnlocked.AsLocalisationString() + "_name";
                string name = m_localisation.GetString(spellKey);
                SetRewardText(m_spellNameText, t, name);
            }
        }

        m_spellUnlocked = Spell.None;
    }

    /// <summary>
    /// Reparents one shared label onto the tray and places it below the item. Calling it again for
    /// another tray moves the same label, so each of the three name texts labels only one tray at a
    /// time.
    /// </summary>
    private void SetRewardText(DropShadowText text, Transform parent, string localisedText)
    {
        GameObject go = text.gameObject;
        go.SetActive(true);
        go.transform.parent = parent;
        go.transform.localPosition = new Vector3(0, -1.2f, -0.5f);
        text.text = localisedText;

        
    }

    /// <summary>
    /// Instantiates the tray prefab under parent at the given local position and names it in the
    /// hierarchy; it logs and returns null if the instance is not a GameObject.
    /// </summary>
    private Transform CreateRewardBackground(Transform parent, Vector3 localPosition, string objectName = "RewardParent")
    {
        GameObject go = Instantiate(m_rewardsTrayPrefab) as GameObject;
        if (go == null)
        {
            TDebug.LogError("Could not create reward background for " + objectName);
            return null;
        }

        go.transform.parent = parent;
        go.transform.localPosition = localPosition;
        go.name = objectName;

        return go.transform;
    }

    /// <summary>
    /// Finishes every remaining step at once. The point reached is the current state, or the queued
    /// state when in Delay, and each block below runs only if that point is at or before its step,
    /// which depends on the enum order. The method always ends by entering Done.
    /// </summary>
    private void SkipAnims()
	{
        int state = (int)((m_state == VisualStates.Delay) ? m_nextStateAfterDelay : m_state);

        Battle currentBattle = m_user.m_currentBattle;
        // Objectives are redrawn only if CompleteObjectives had not finished and the battle is not
        // a gate.
        if (state <= (int)VisualStates.CompleteObjectives && !m_user.m_currentBattle.m_isGate)
        {
            // objectives
            for (int i = 0; i < NUM_STARS; ++i)
            {
                m_stars[i].m_text.text = currentBattle.m_objectives[i].GetString(currentBattle.m_id, i);
                m_stars[i].m_star.gameObject.SetActive(true);
                m_stars[i].m_icon.gameObject.SetActive(true);
                m_stars[i].m_icon.SetSprite(currentBattle.m_objectives[i].GetIcon());

                if (currentBattle.m_objectives[i].m_complete)
                {
                    m_stars[i].m_star.color = Color.white;
                    m_stars[i].m_icon.color = Color.yellow;
                    m_stars[i].m_icon.GetComponent<Renderer>().material.SetFloat("_Bri", 0.75f);
                }
                else
                {
                    m_stars[i].m_star.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
                    m_stars[i].m_icon.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
                    m_stars[i].m_icon.GetComponent<Renderer>().material.SetFloat("_Bri", 0f);
                }
            }
        }

        if (state <= (int)VisualStates.CollectGold)
        {
            if (m_goldHolder != null)
            {
                m_goldHolder.SetActive(true);
            }

            if (m_goldText != null)
            {
                // The counts jump straight to their final totals.
                m_goldText.text = m_goldToAward.ToString("#,##0");
            }
        }

        if (state <= (int)VisualStates.CollectMedallions)
        {
            if (m_medallionHolder != null)
            {
                m_medallionHolder.SetActive(true);
            }

            if (m_medallionText != null)
            {
                m_medallionText.text = m_medallionsToAward.ToString("#,##0");
            }
        }

        if (state <= (int)VisualStates.CheckForRewards && !m_checkRewardWait)
        {
			if (m_wonBattle)
			{
				CheckForRewards(out m_fragmentAwarded, out m_heroAwarded, out m_spellUnlocked, out m_unitAwarded);
			}
                // Uses the same slot setup as the CheckForRewards state: count the rewards, then
                // place slot 0.
                m_rewardIndex = 0;

                m_numRewards = 0;
                m_numRewards += m_fragmentAwarded ? 1 : 0;
                m_numRewards += (m_heroAwarded != UnitClass.None ? 1 : 0);
                m_numRewards += (m_spellUnlocked != Spell.None ? 1 : 0);
                m_numRewards += (m_unitAwarded != UnitClass.None ? 1 : 0);

                SetNextRewardPosition();
        }

        if (m_fragmentAwarded || m_heroAwarded != UnitClass.None || m_spellUnlocked != Spell.None || m_unitAwarded != UnitClass.None)
        {
            // Jumps the ShowRewards animation on layer 0 to its end.
            m_animator.Play("ShowRewards", 0, 1.0f);
            m_rewardsHolder.SetActive(true);
        }

        // Each reward still pending is placed without its bounce and the slot is advanced, in the
        // same hero, unit, fragment, spell order that NextRewardState uses.
        if (state <= (int)VisualStates.ShowHeroReward && m_heroAwarded != UnitClass.None)
        {
            m_unlockBig.Show(m_heroAwarded, true, true);
            CreateClassReward(m_rewardsHolder.transform, m_rewardLocalPosition, m_heroAwarded, true, false);
            m_heroAwarded = UnitClass.None;

            SetNextRewardPosition();
        }

        if (state <= (int)VisualStates.ShowUnitReward && m_unitAwarded != UnitClass.None)
        {

            m_unlockBig.Show(m_unitAwarded, false, true);
            CreateClassReward(m_rewardsHolder.transform, m_rewardLocalPosition, m_unitAwarded, false, false);
            m_unitAwarded = UnitClass.None;

            SetNextRewardPosition();                        
        }

        if (state <= (int)VisualStates.ShowFragmentReward && m_fragmentAwarded)
        {
            m_fragment.SetActive(true);
            UpdateFragmentReward(m_rewardsHolder.transform, m_rewardLocalPosition, false);

            SetNextRewardPosition();
        }

        if (state <= (int)VisualStates.ShowSpellReward && m_spellUnlocked != Spell.None)
        {
            UpdateSpellReward(m_rewardsHolder.transform, m_rewardLocalPosition, false);
        }

        ChangeState(VisualStates.Done);
    }

    /// <summary>
    /// Only raises the flag. Awake binds this to the continue button, and ChangeState swaps it for
    /// ContinueClicked on entering Done.
    /// </summary>
    private void Skip()
    {
        m_skip = true;
    }

    /// <summary>
    /// Returns the last pooled model and posts BattleEnd; this runs on each tap once the screen is
    /// Done.
    /// </summary>
    private void ContinueClicked()
    {
        if(m_heroObject)
            PoolManager.Instance.Return(m_heroObject);

        Briteto.EventGameState _event = new Briteto.EventGameState(Briteto.EventGameState.eGameState.BattleEnd);
        m_eventManager.AddEvent(_event.AsEvent);
    }

    /// <summary>
    /// Spreads m_numRewards trays 3 units apart, centred on 0, and places the next tray at slot
    /// m_rewardIndex before advancing the index. With three rewards the full width is 6, so the
    /// slots land at x -3, 0 and 3; a single reward sits at 0.
    /// </summary>
    private void SetNextRewardPosition()
    {
        float spacing = 3;
        float fullWidth = spacing * (m_numRewards - 1);
        float start = m_rewardIndex * spacing - fullWidth / 2;
        m_rewardLocalPosition = new Vector3(start, 0, 0);

        m_rewardIndex++;
    }
}
