/*
 * Runs a chain skill that hits one unit and then hops to nearby units. While targetting it follows
 * the mouse, or casts at once when auto-cast is set. Once the star object is gone or inactive it
 * switches to Casted and hits the unit inside the skill area nearest its centre. From then on
 * SkillUpdate makes one jump every m_timeBetweenChainJumps seconds to the closest eligible unit
 * within m_chainJumpRange of the last target, drawing a stretched animation between the two,
 * applying all effects and posting an optional hit sound. SkillFinish ends the chain when no
 * target is found or the jump count is spent.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkillChain : Skill
{
    /// <summary>
    /// Jumps made since the first hit. It is reset to 0 at cast and incremented before each search,
    /// so with m_numChainJumps = 3 the searches run at counts 1 and 2, and at most three units are
    /// hit in total.
    /// </summary>
    private int     m_currJump;
    /// <summary>
    /// Time.time at which the next jump may happen; every Casted update compares it with Time.time.
    /// </summary>
    private float   m_nextJumpTime;
    /// <summary>
    /// Seconds the current jump animation has been shown; ShowSkillChainAnimation resets it and
    /// SkillUpdate compares it with m_animationClipLength to hide the animation.
    /// </summary>
    private float   m_animTimer;
    /// <summary>
    /// Unit the chain is on now; each jump measures range from it, and null means the chain is
    /// over.
    /// </summary>
    private GameObject  m_currTarget;
    private float       m_animationClipLength = 1.0f; //Needed to ensure the chained animation is displayed correctly

    //Public
    public int      m_numChainJumps = 3;
    public float    m_timeBetweenChainJumps = 0.2f;
    /// <summary>
    /// Range is measured in the x-y plane from the current target, and a unit at exactly this
    /// distance is out of range.
    /// </summary>
    public float    m_chainJumpRange = 3.0f;
    /// <summary>
    /// Left empty, no hit sound event is posted.
    /// </summary>
    public string   m_onChainHitAudioEventName = string.Empty;

    public SkillChain()
        : base()
    { }

    public override void SkillStart ()
    {
        // The clip length is read only if the animation object has an Animator; otherwise the
        // 1-second default stays.
        if ( m_animation.GetComponent<Animator>() )
        {
            m_animationClipLength = m_animation.GetComponent<Animator>().GetCurrentAnimatorStateInfo( 0 ).length;
        }
    }

    public override void ApplySkillToUnit ( Entity target )
    {
        // Effects apply only once the skill is Casted, so calls while targetting or during the
        // star phase do nothing; each m_effect entry uses the skill's own position as its source.
        if ( m_curState != State.Casted )
        {
            return;
        }

        int effectCount = m_effect.Length;

        for ( int i = 0; i < effectCount; ++i )
        {
            target.Effectable.ApplyEffect( m_effect[ i ], transform.position );
        }
    }

    public override void SkillUpdate ()
    {
        // SkillUpdate moves the skill through Targetting, Star and Casted, doing one step of the
        // current state per update.
        if ( m_curState == State.Targetting )
        {
            // With auto-cast the skill is cast for the player at once instead of following the
            // mouse.
            if ( m_autoCast )
            {
                Cast( UnitControl.Player );
            }
            else if ( !m_lockPos )
            {
                Vector3 mousePos = Camera.main.ScreenToWorldPoint( Input.mousePosition );
                    
                // Keeps the top edge of the skill area below m_settings.m_ySkill; e.g. with
                // m_ySkill 4 and height 2, a mouse at y 3.5 is moved to y 3.
                if ( mousePos.y + m_dimentions.y / 2 >= m_settings.m_ySkill )
                {
                    mousePos = new Vector3( mousePos.x, m_settings.m_ySkill - m_dimentions.y / 2, mousePos.z );
                }

                transform.position = new Vector3( mousePos.x, mousePos.y, Z_POS_CAST );
            }
        }
        else if ( m_curState == State.Star )
        {
            if ( m_star == null || m_star.activeSelf == false )
            {
                // Must be set before ApplySkillToClosestUnit, since ApplySkillToUnit ignores
                // targets unless the state is Casted.
                m_curState = State.Casted;

                if ( m_spell != Spell.None )
                {
                    Time.timeScale = 1.0f;
                }

                UpdateLayer();

                if ( m_AOESprite) 
                {
                    m_AOESprite.gameObject.SetActive( false );
                }
                
                ApplySkillToClosestUnit(); //No need to range check, closest unit is in range.
               
                m_currJump      = 0;
                // The first jump waits one full interval after the initial hit.
                m_nextJumpTime  = Time.time + m_timeBetweenChainJumps;

                PostCastAnimation();
            }
        }
        else if ( m_curState == State.Casted )
        {
            UpdateLayer();

            // Counts up the animation's display time and hides it once it reaches the clip length;
            // the next jump shows it again.
            if ( m_animTimer < m_animationClipLength )
            {
                m_animTimer += Time.deltaTime;

                if (m_animTimer >= m_animationClipLength)
                {
                    m_animation.SetActive( false );
                }
            }

            if ( Time.time >= m_nextJumpTime )
            {
                // Returning here also keeps the position read below from using a null target.
                if (m_currTarget == null)
                {
                    //We've finished with the end of the chain (or/and have 1 or less targets in range)
                    SkillFinish();
                    return;
                }

                // Kept as the start point of the jump animation, because m_currTarget is replaced
                // below.
                Vector3 oldPos = m_currTarget.transform.position;

                m_currJump++;

                // Searches only while jumps remain; otherwise m_currTarget is kept and the check
                // below ends the chain.
                if ( m_currJump < m_numChainJumps )
                {
                    Vector2 v2OldPos = new Vector2( m_currTarget.transform.position.x, m_currTarget.transform.position.y );

                    GameObject newTarget    = null;
                    float closestTargetDist = float.MaxValue;

                    // With friendly fire both armies are candidates. One loop walks up to the
                    // longer list and guards each index, so 5 player and 2 enemy units give 5
                    // passes, with enemy checks only in the first 2.
                    if ( m_settings.m_friendlyFire )
                    {
                        int playerArmyNum   = m_armyManager.m_army.Count;
                        int enemyArmyNum    = m_armyManager.m_enemyArmy.Count;

                        int maxArmy         = Mathf.Max( playerArmyNum, enemyArmyNum );

                        List<Unit> playerArmy   = m_armyManager.m_army;
                        List<Unit> enemyArmy    = m_armyManager.m_enemyArmy;

                        for ( int i = 0; i < maxArmy; ++i )
                        {
                            // A candidate must not be the current target, must not be Zapped and
                            // must be alive. Of those in range the strictly closest wins, so a tie
                            // keeps the first found, with the player unit checked before the enemy
                            // unit at the same index.
                            if ( i < playerArmyNum && playerArmy[ i ].gameObject != m_currTarget
                              && playerArmy[ i ].Effectable.Zapped == false && playerArmy[i].Alive )
                            {
                                float dist = Vector2.Distance( playerArmy[ i ].transform.position, v2OldPos );
                                if ( dist < m_chainJumpRange && dist < closestTargetDist )
                                {
                                    closestTargetDist = dist;
                                    newTarget = playerArmy[ i ].gameObject;
                                }
                            }

                            if ( i < enemyArmyNum && enemyArmy[ i ].gameObject != m_currTarget
                              && enemyArmy[ i ].Effectable.Zapped == false && enemyArmy[i].Alive )
                            {
                                float dist = Vector2.Distance( enemyArmy[ i ].transform.position, v2OldPos );
                                if ( dist < m_chainJumpRange && dist < closestTargetDist )
                                {
                                    closestTargetDist = dist;
                                    newTarget = enemyArmy[ i ].gameObject;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Without friendly fire only the army opposing the controller is searched.
                        List<Unit> army     = ( m_controller == UnitControl.Player ) ? m_armyManager.m_enemyArmy : m_armyManager.m_army;
                        int armyNum         = army.Count;

                        for ( int i = 0; i < armyNum; ++i )
                        {
                            if ( army[ i ].gameObject != m_currTarget && army[ i ].Effectable.Zapped == false && army[i].Alive )
                            {
                                // Both points are cut to x-y, so the distance ignores z.
                                float dist = Vector3.Distance( (Vector2)army[ i ].transform.position, v2OldPos );

                                if ( dist < m_chainJumpRange && dist < closestTargetDist )
                                {
                                    newTarget = army[ i ].gameObject;
                                    closestTargetDist = dist;
                                }
                            }
                        }
                    }

                    m_currTarget = newTarget;
                }
                
                // Ends when the search found no unit or the jump count is spent.
                if ( m_currTarget == null || m_currJump >= m_numChainJumps)
                {
                    //We've finished with the end of the chain (or/and have 1 or less targets in range)
                    SkillFinish();
                }
                else
                {
                    ShowSkillChainAnimation( oldPos, m_currTarget.transform.position );
                    // The target must carry a Unit component; its effects are applied after the
                    // animation is placed.
                    ApplySkillToUnit( m_currTarget.GetComponent<Unit>() );

                    m_nextJumpTime = Time.time + m_timeBetweenChainJumps;

                    if ( m_onChainHitAudioEventName != string.Empty)
                    {
                        Briteto.EventAudio audioEvent = new Briteto.EventAudio( m_onChainHitAudioEventName, m_currTarget.transform );
                        Briteto.EventManager.Instance.AddEvent( audioEvent.AsEvent );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Places the animation at the start point at z -19, rotates it about z to face the end point
    /// and scales it on x to cover the distance. Resetting m_animTimer lets SkillUpdate hide it
    /// after one clip length.
    /// </summary>
    private void ShowSkillChainAnimation ( Vector3 v3StartPosition, Vector3 v3EndPosition )
    {
        m_animation.SetActive( true );
        m_animTimer = 0.0f;

        //Show and position (rotate and scale correctly) skill.
        m_animation.transform.position = new Vector3( v3StartPosition.x, v3StartPosition.y, -19.0f );

        Vector3 v3Delta = v3EndPosition - v3StartPosition;
        float mag = Vector3.Magnitude( v3Delta );

        v3Delta.Normalize();

        //Rotate Animation
        // The angle from the right, 0..180 degrees; for example straight up gives 90.
        float angle = Vector3.Angle( v3Delta, Vector3.right );

        // Vector3.Angle gives only 0..180, so the up component picks the side: a delta of (0,-1)
        // gives 90, then 360 - 90 = 270, pointing down.
        float dot = Vector3.Dot( v3Delta, Vector3.up );
        angle = dot >= 0 ? angle : 360 - angle;
        m_animation.transform.rotation = Quaternion.AngleAxis( angle, Vector3.forward );

        //Scale Animation - Animation length is ~three units
        float xScale = mag / 3;
        // With the ~three-unit length, a 6-unit jump gives an xScale of 2.
        m_animation.transform.localScale = new Vector3( xScale, 1.0f, 1.0f );
    }

    /// <summary>
    /// Runs the PreSkillFinish hook, resets the star's Animator speed to 1 and hides the animation.
    /// A persisting skill is flagged and moved to the Z_POS_PERSIST depth; otherwise a pooled
    /// object goes back to the pool manager, and any other object is left as it is.
    /// </summary>
    private void SkillFinish()
    {
        PreSkillFinish();

        if ( m_star )
        {
            m_star.GetComponent<Animator>().speed = 1.0f;
        }

        if ( m_animation )
        {
            m_animation.SetActive( false );
        }

        if ( m_persists )
        {
            m_persisting = true;

            Vector3 oldPos = transform.position;
            transform.position = new Vector3( oldPos.x, oldPos.y, Z_POS_PERSIST );
        }
        else if ( GetComponent<PoolObject>() )
        {
            m_poolManager.Return( gameObject );
        }
    }

    /// <summary>
    /// Picks the unit nearest the skill's centre among those InSkill accepts, using the same army
    /// choice as the jump search, then hits it and makes it the chain's first link.
    /// </summary>
    private void ApplySkillToClosestUnit()
    {
        Unit closestUnit = null;

        // A unit farther than this from the centre can never be chosen.
        float closestDist   = 100000.0f; //random number that is relatively big
        Vector2 v2Pos       = new Vector2 ( transform.position.x, transform.position.y );

        if ( m_settings.m_friendlyFire )
        {
            int playerArmyNum   = m_armyManager.m_army.Count;
            int enemyArmyNum    = m_armyManager.m_enemyArmy.Count;

            int maxCount = playerArmyNum > enemyArmyNum ? playerArmyNum : enemyArmyNum;

            for ( int i = 0; i < maxCount; ++i )
            {
                if ( i < playerArmyNum && InSkill( m_armyManager.m_army[ i ] ) )
                {
                    float dist = Vector2.Distance( m_armyManager.m_army[ i ].transform.position, v2Pos );

                    if ( dist < closestDist )
                    {
                        closestDist = dist;
                        closestUnit = m_armyManager.m_army[ i ];
                    }
                }

                if ( i < enemyArmyNum && InSkill( m_armyManager.m_enemyArmy[ i ] ) )
                {
                    float dist = Vector2.Distance( m_armyManager.m_enemyArmy[ i ].transform.position, v2Pos );

                    if ( dist < closestDist )
                    {
                        closestDist = dist;
                        closestUnit = m_armyManager.m_enemyArmy[ i ];
                    }
                }
            }
        }
        else
        {
            List<Unit> army     = ( m_controller == UnitControl.Player ) ? m_armyManager.m_enemyArmy : m_armyManager.m_army;
            int armyCount       = army.Count;

            for ( int i = 0; i < armyCount; ++i )
            {
                if ( InSkill( army[ i ] ) )
                {
                    float dist = Vector2.Distance( army[ i ].transform.position, v2Pos );

                    if ( dist < closestDist )
                    {
                        closestDist = dist;
                        closestUnit = army[ i ];
                    }
                }
            }
        }

        // If no unit is in the area, there is no target and the chain ends on the first update.
        m_currTarget = null;
        if ( closestUnit != null )
        {
            //Apply effect to unit and store as the current target for jumping
            ApplySkillToUnit( closestUnit );

            m_currTarget = closestUnit.gameObject;

            // The first hit posts the same optional sound as each later jump.
            if ( m_onChainHitAudioEventName != string.Empty)
            {
                Briteto.EventAudio audioEvent = new Briteto.EventAudio( m_onChainHitAudioEventName, m_currTarget.transform );
                Briteto.EventManager.Instance.AddEvent( audioEvent.AsEvent );
            }
        }
    }
}
