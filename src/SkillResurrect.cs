/*
 * Runs a skill that spawns units through events. While the player targets it, it follows the
 * mouse. Once the star object is gone or inactive it switches to Casted, shows its animation,
 * starts a timer of m_duration seconds and posts m_maxUnits EventSpawnSkelly events at random
 * points in the skill rectangle. When the timer runs out it finishes and returns to the pool if
 * pooled.
 */
using UnityEngine;

using Briteto;

public class SkillResurrect : Skill
{
    public SkillResurrect()
        : base()
    {}

	/// <summary>
	/// Static, so every SkillResurrect shares this spawn count.
	/// </summary>
	public static int m_maxUnits = 6;

    public override void SkillUpdate ()
    {
        if ( m_curState == State.Targetting && !m_lockPos && m_controller == UnitControl.Player)
        {
            Vector3 mousePos = Camera.main.ScreenToWorldPoint( Input.mousePosition );
            UpdateCastPositioning( mousePos );
        }

        if ( m_curState == State.Star )
        {
            if ( m_star == null || m_star.activeSelf == false )
            {
                m_curState = State.Casted;

                if ( m_spell != Spell.None )
                {
                    Time.timeScale = 1.0f;
                }

                if ( m_AOESprite) 
                {
                    m_AOESprite.gameObject.SetActive( false );
                }

                if ( m_animation )
                {
                    m_animation.SetActive( true );
                }

                m_timer = Time.time + m_duration;

                for ( int i = 0; i < m_maxUnits; ++i )
                {
                    // Each spawn point is uniform over the skill rectangle: with x 4 and width 2,
                    // x falls in 3..5, and z is set to 0.
                    float randPosX = Random.Range( transform.position.x - m_dimentions.x / 2,
                                                   transform.position.x + m_dimentions.x / 2 );

                    float randPosY = Random.Range( transform.position.y - m_dimentions.y / 2,
                                                    transform.position.y + m_dimentions.y / 2 );

                    Vector3 randomSpawn = new Vector3( randPosX, randPosY, 0.0f );

                    //Distribute Across skill
                    EventSpawnSkelly spawnEvent = new EventSpawnSkelly( m_controller == UnitControl.Player, randomSpawn );
                    // The event's flag is true when the player controls the skill.
                    m_eventManager.AddEvent( spawnEvent.AsEvent );
                }

                PostCastAnimation();
            }
        }

        // A separate if rather than else-if, so a duration of 0 finishes in the same update as the
        // cast.
        if ( m_curState == State.Casted && Time.time >= m_timer )
        {
            PreSkillFinish();

            if ( m_star )
            {
                m_star.GetComponent<Animator>().speed = 1.0f;
            }

            if ( GetComponent<PoolObject>() )
            {
                m_poolManager.Return( gameObject );
            }
        }
	}

    /// <summary>
    /// Replaces the base version without calling it and only posts the cast sound when a name is
    /// set.
    /// </summary>
    public override void PostCastAnimation ()
    {
        if ( m_onCastSoundEventName != string.Empty)
        {
            Briteto.EventAudio audioEvent = new Briteto.EventAudio( m_onCastSoundEventName, m_transform );
            Briteto.EventManager.Instance.AddEvent( audioEvent.AsEvent );
        }
    }
}
