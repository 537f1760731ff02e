/*
 * Runs a wind skill that pushes projectiles back. At start it takes its wind strength from the
 * first Pushback effect. After the cast animation it applies that force to every Projectile in the
 * scene and lists them, and while the effect lasts it also catches ProjectileShot events for this
 * instance so newly fired projectiles get the force too. Before finishing it sets the force on
 * every listed projectile to zero and empties the list.
 */
using UnityEngine;

using Briteto;

using System.Collections.Generic;

public class SkillGaleForceWind : Skill
{
    /// <summary>
    /// Used when m_effect holds no Pushback entry.
    /// </summary>
    private float                   m_pushbackEffectPotency = 10.0f;
    private List<Projectile>        m_affectedProjectiles = new List<Projectile>(); //List of Current Affected Projectiles

    public SkillGaleForceWind()
        : base()
    { }

    public override void SkillStart ()
    {
        base.SkillStart();

        for ( int i = 0; i < m_effect.Length; ++i )
        {
            if ( m_effect[ i ].effect == eEffect.Pushback )
            {
                m_pushbackEffectPotency = m_effect[ i ].m_potency;
                break;
            }
        }
    }

    public override void PostCastAnimation()
    {
        base.PostCastAnimation();

        Projectile[] v_allCurrentProjectiles = GameObject.FindObjectsOfType<Projectile>();

        // Cleared so the list holds only the projectiles found in this pass.
        if ( m_affectedProjectiles.Count > 0 )
        {
            m_affectedProjectiles.Clear();
        }

        foreach ( Projectile projectile in v_allCurrentProjectiles )
        {
            projectile.ApplyWindForce( m_pushbackEffectPotency );
            m_affectedProjectiles.Add( projectile );
        }
    }

    public override void PreSkillFinish()
    {
        base.PreSkillFinish();

        // Walks backwards so RemoveAt does not shift entries not yet visited.
        for ( int i = m_affectedProjectiles.Count - 1; i >= 0; --i )
        {
            m_affectedProjectiles[ i ].ApplyWindForce( 0.0f ); //remove effect
            m_affectedProjectiles.RemoveAt( i );
        }

        m_affectedProjectiles.TrimExcess();
    }

    protected override void UpdateSkillEffectsOverTime ()
    {
        base.UpdateSkillEffectsOverTime();

        // Drains every queued ProjectileShot event addressed to this instance's id.
        while ( m_eventManager.HasEvent( eEvent.ProjectileShot, GetInstanceID() ) )
        {
            EventProjectileShot e = (EventProjectileShot)m_eventManager.NextEvent( eEvent.ProjectileShot, GetInstanceID() );

            if ( e.m_projectileComponent )
            {
                e.m_projectileComponent.ApplyWindForce( m_pushbackEffectPotency );
                m_affectedProjectiles.AddUnique( e.m_projectileComponent );
            }
        }
    }

    public override void ApplySkillToUnit ( Entity target )
    {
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

    protected override void ApplySkillToUnits()
    {
        // With friendly fire, units in the skill area from both armies are hit; otherwise only the
        // army opposing the controller.
        if ( m_settings.m_friendlyFire )
        {
            int playerArmyNum   = m_armyManager.m_army.Count;
            int enemyArmyNum    = m_armyManager.m_enemyArmy.Count;

            int maxCount = playerArmyNum > enemyArmyNum ? playerArmyNum : enemyArmyNum;

            for ( int i = 0; i < maxCount; ++i )
            {
                if ( i < playerArmyNum && InSkill( m_armyManager.m_army[ i ] ) )
                {
                    ApplySkillToUnit( m_armyManager.m_army[ i ] );
                }

                if ( i < enemyArmyNum && InSkill( m_armyManager.m_enemyArmy[ i ] ) )
                {
                    ApplySkillToUnit( m_armyManager.m_enemyArmy[ i ] );
                }
            }
        }
        else
        {
            List<Unit> army = ( m_controller == UnitControl.Player ) ? m_armyManager.m_enemyArmy : m_armyManager.m_army;

            for ( int i = 0; i < army.Count; ++i )
            {
                if ( InSkill( army[ i ] ) )
                {
                    ApplySkillToUnit( army[ i ] );
                }
            }
        }
    }
}
