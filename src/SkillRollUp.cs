/*
 * Runs a rolling-ball skill through the base Skill states. SkillStart and Cast work out how far
 * the ball travels and where it stops. On each Casted frame, SkillUpdate calls UpdateMove,
 * UpdatePickup, UpdateUnits and UpdateSkillEnd in that order. Entities taken in, and the shadow
 * renderers hidden for them, stay in m_entities and m_shadowRenderers until UpdateSkillEnd applies
 * the post effects, shows the shadows again and empties both lists. For non-player controllers the
 * object is mirrored and rolls toward smaller X.
 */
using UnityEngine;
using Briteto;
using System.Collections.Generic;

/// <summary>
/// Rolling ball skill: grows from min to max scale while moving horizontally, picks up corpses and
/// target units it overlaps, spins them around itself, then applies m_postEffect to all of them
/// when it reaches m_endXValue, touches a boss or its duration runs out.
/// </summary>
public class SkillRollUp : Skill {
	public float m_rollSpeed = 360f;
	/// <summary>
	/// World units per second along X, used for the ball in UpdateMove and for the carried entities
	/// in UpdateUnits, so they keep pace with it.
	/// </summary>
	public float m_moveSpeed = 10f;
	/// <summary>
	/// Both scales are multiplied by the transform's local scale in SkillStart, so local scale (2,
	/// 2) with 1 and 0.5 gives (2, 2) and (1, 1).
	/// </summary>
	public float m_minScale = .5f;
	public float m_maxScale = 1f;
	/// <summary>
	/// Seconds after Cast to reach full size; with 1, the hit size is halfway between min and max
	/// 0.5 s after casting.
	/// </summary>
	public float m_timeToFullSize = 1f;
	/// <summary>
	/// Fraction of the screen width, clamped to 0..1 in SkillStart and turned into the world
	/// distance the ball rolls; 0.25 means a quarter of the screen.
	/// </summary>
	public float m_screenDistance = .25f;

	/// <summary>
	/// Applied to every carried entity when the roll ends; a touched boss gets only the first entry
	/// whose effect is Damage.
	/// </summary>
	public Effect[] m_postEffect;
	public GameObject m_rollingGraphics;
	public Transform m_rollupGraphicsTransform;
	public string m_postSkillDebris = string.Empty;

	private float m_rollSpeedRad;
	/// <summary>
	/// Stays zero when m_rollingGraphics is null, because SkillStart returns before measuring it.
	/// </summary>
	private float m_travelDistanceWorld;
	/// <summary>
	/// Either the army manager's list itself or, with friendly fire, a new list holding both
	/// armies.
	/// </summary>
	private List<Unit> m_targetArmy;
	private List<Corpse> m_corpses;
	private float m_tCastTime;
	private Vector2 m_maxScaleVector, m_minScaleVector;
	/// <summary>
	/// Set in Cast; UpdateSkillEnd ends the roll once the ball passes it in its direction of
	/// travel.
	/// </summary>
	private float m_endXValue = 10f;

	private Boss m_hitBoss;

	private List<Entity> m_entities = new List<Entity>();
	private List<Renderer> m_shadowRenderers = new List<Renderer>();

	/// <summary>
	/// Prepares working values once: the clamped screen fraction, the scaled min and max vectors
	/// and the roll speed in radians. Only when rolling graphics exist does it also measure the
	/// travel distance and mirror non-player copies.
	/// </summary>
	public override void SkillStart() {
		m_screenDistance = Mathf.Clamp01(m_screenDistance);

		m_maxScaleVector = new Vector3(m_maxScale * m_transform.localScale.x, m_maxScale * m_transform.localScale.y);
		m_minScaleVector = new Vector3(m_minScale * m_transform.localScale.x, m_minScale * m_transform.localScale.y);

		m_rollSpeedRad = m_rollSpeed * Mathf.Deg2Rad;
		m_dimentions.Set(m_minScale, m_minScale);

		if (m_rollingGraphics == null) return;

		var cam = Camera.main;
		// Two points on the near clip plane, at pixel 0 and at m_screenDistance of the screen
		// width; their X gap is the travel distance, e.g. pixels 0 and 250 on a 1000-pixel screen.
		var p1 = cam.ScreenToWorldPoint(new Vector3(0, 0, cam.nearClipPlane));
		var p2 = cam.ScreenToWorldPoint(new Vector3(Screen.width * m_screenDistance, 0, cam.nearClipPlane));
		m_travelDistanceWorld = Mathf.Abs(p2.x-p1.x);
		// Non-player copies turn 180 degrees about Y, and every transform after index 0 of
		// AllTransforms has its local Z negated.
		if (m_controller != UnitControl.Player)
		{
			var rotation = m_transform.eulerAngles;
			m_transform.eulerAngles = new Vector3(rotation.x, Mathf.Round(rotation.y + 180), rotation.z);
			Vector3 position = m_transform.localPosition;
			Transform[] t = m_transform.AllTransforms();
			for (int i = 1, c = t.Length; i < c; ++i) {
				position = t[i].localPosition;
				t[i].localPosition = new Vector3( position.x, position.y, -position.z );
			}
		}
	}

	/// <summary>
	/// Keeps the preview's top edge under m_settings.m_ySkill and leaves room for the whole roll,
	/// e.g. minX -10, maxX 10 and travel 4 allow X from -10 to 6.
	/// </summary>
	public override void UpdateCastPositioning(Vector3 newPos) 
	{
		if (newPos.y + m_extents.y >= m_settings.m_ySkill)
			newPos = new Vector3(newPos.x, m_settings.m_ySkill - m_extents.y, newPos.z);
		newPos.x = Mathf.Clamp(newPos.x, m_unitManager.m_minX, m_unitManager.m_maxX - m_travelDistanceWorld);
			
		m_transform.position = new Vector3(newPos.x, newPos.y, Z_POS_CAST);
	}

	/// <summary>
	/// In Ready the skill casts or follows the mouse, in Star it waits for the star object to
	/// finish, and in Casted it advances the roll until the duration or an end condition stops it.
	/// </summary>
	public override void SkillUpdate() 
	{
		switch(m_curState)
		{
		case State.Ready:
			if(m_autoCast)
				Cast();
			else if(!m_lockPos && m_controller == UnitControl.Player)
			{
				Vector3 newPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
				UpdateCastPositioning(newPos);
			}

			break;
		case State.Star:
			if(m_star == null || !m_star.activeSelf)
			{
				m_curState = State.Casted;
				Time.timeScale = SkillManager.Instance.TimeScale;

				UpdateLayer();

				if(m_animation)
					m_animation.SetActive(true);
				
				m_timer = Time.time + m_duration;

				PostCastAnimation();
			}
			break;
		case State.Casted:
			UpdateLayer();
			if(Time.time >= m_timer)
			{
				// The duration has run out before the end X or a boss: the roll ends here first,
				// so the carried entities are let go as at its end.
				UpdateSkillEnd(true);
				PreSkillFinish();
				if(m_star) m_star.GetComponent<Animator>().speed = 1f;
				if(m_persists)
				{
					if(m_animation)
						m_animation.SetActive(false);
					m_persisting = true;
					Vector3 pos = m_transform.position;
					m_transform.position = new Vector3(pos.x, pos.y, GameManager.EffectsZ);
				}
				else if(GetComponent<PoolObject>())
					m_poolManager.Return(gameObject);
				break;
			}

			// Runs every frame while casted, until the frame the duration timer finishes the skill.
			UpdateMove();
			// Pickup runs after the move so overlap is tested at the new position, and before
			// UpdateUnits so anything taken this frame already orbits; UpdateSkillEnd comes last
			// so a boss touched this frame ends the roll now.
			UpdatePickup();
			UpdateUnits();
			UpdateSkillEnd();
			break;
		}
	}

	/// <summary>
	/// Restores the starting hit size and clears the boss. For non-player copies with graphics it
	/// repeats SkillStart's 180-degree turn and Z negation; since doing that twice returns to the
	/// first pose, each call toggles the mirroring.
	/// </summary>
	public override void Reset() 
	{
		base.Reset();
		m_dimentions.Set(m_minScale, m_minScale);
		m_hitBoss = null;
		if(m_controller != UnitControl.Player && m_rollingGraphics != null)
		{
			var rotation = m_transform.eulerAngles;
			m_transform.eulerAngles = new Vector3(rotation.x, Mathf.Round(rotation.y + 180), rotation.z);
			Vector3 position = m_transform.localPosition;
			Transform[] t = m_transform.AllTransforms();
			for (int i = 1, c = t.Length; i < c; ++i) {
				position = t[i].localPosition;
				t[i].localPosition = new Vector3( position.x, position.y, -position.z );
			}
		}
	}

	/// <summary>
	/// Applies every m_effect entry from the ball's position, only while Casted; TryPickup calls
	/// this on each frame an entity overlaps, so the effects are applied again every frame.
	/// </summary>
	public override void ApplySkillToUnit(Entity target) 
	{
		if(m_curState != State.Casted)
			return;
		for(int i = 0; i < m_effect.Length; ++i)
			target.Effectable.ApplyEffect(m_effect[i], m_transform.position);
	}

	/// <summary>
	/// Clamps the start so the whole travel fits in the unit manager's range, then sets the end
	/// ahead in the direction of travel; e.g. a player cast at x 8 with maxX 10 and travel 4 moves
	/// to 6 and ends at 10.
	/// </summary>
	public override void Cast(UnitControl skillControl = UnitControl.Player) 
	{
		base.Cast(skillControl);
		m_tCastTime = Time.time;
		if( skillControl == UnitControl.Player )
		{
			Vector3 vec = m_transform.position;
			vec.x = Mathf.Clamp(vec.x, m_unitManager.m_minX, m_unitManager.m_maxX - m_travelDistanceWorld);
			m_transform.position = vec;
			m_endXValue = m_transform.position.x + m_travelDistanceWorld;
		}
		else
		{
			Vector3 vec = m_transform.position;
			vec.x = Mathf.Clamp(vec.x, m_unitManager.m_minX + m_travelDistanceWorld, m_unitManager.m_maxX);
			m_transform.position = vec;
			m_endXValue = m_transform.position.x - m_travelDistanceWorld;
		}
		m_endXValue = Mathf.Clamp(m_endXValue, m_unitManager.m_minX, m_unitManager.m_maxX);
		m_targetArmy = m_controller == UnitControl.Player ? m_armyManager.m_enemyArmy : m_armyManager.m_army;
		if (m_settings.m_friendlyFire)
		{
			// Copied first so AddRange does not append the second army to the army manager's own
			// list.
			m_targetArmy = new List<Unit>(m_targetArmy);
			m_targetArmy.AddRange( m_controller == UnitControl.Player ? m_armyManager.m_army : m_armyManager.m_enemyArmy );
		}
		m_corpses = m_armyManager.m_corpses;
	}

	/// <summary>
	/// With m_autoApply set, spawns the cast debris just above the ball and starts the looping
	/// sound that UpdateSkillEnd later stops.
	/// </summary>
	public override void PostCastAnimation()
	{
		if(m_autoApply)
		{
			if(m_debris != string.Empty)
			{
				GameObject debris = m_poolManager.Get(m_debris);
				if(debris)
				{
					debris.SetActive(true);
					debris.transform.position = new Vector3(m_transform.position.x, m_transform.position.y + .2f, Z_POS_DEBRIS);
				}
			}
			if(m_onCastSoundEventName != string.Empty) {
				EventAudio e = new EventAudio(m_onCastSoundEventName + "Loop", m_transform);
				EventManager.Instance.AddEvent(e.AsEvent);
			}
		}
	}

	/// <summary>
	/// For a circle, two tests must pass: the distance from the center shifted by the graphics
	/// offset must be within m_dimentions.x, and the point must lie in the ellipse with half-axes x
	/// and y around the unshifted center. E.g. dimensions (1, 0.5) and offset (0.6, 0.3) give 0.36
	/// + 0.36 = 0.72, which is inside. A square uses the dimensions as full width and height.
	/// </summary>
	public override bool InSkill(Vector3 pos) 
	{
		switch(m_shape)
        {
            case eShape.Circle: 
			{
				Vector2 curVect = m_transform.position;
				if(m_rollupGraphicsTransform) {
					curVect += (Vector2) m_rollupGraphicsTransform.localPosition;
				}
				if(Vector2.Distance(pos, curVect) <= m_dimentions.x)
				{
					Vector3 circlecenter = m_transform.position;
					float xCal = Mathf.Pow(pos.x - circlecenter.x, 2);
					xCal /= Mathf.Pow(m_dimentions.x, 2);
					float yCal = Mathf.Pow(pos.y - circlecenter.y, 2);
					yCal /= Mathf.Pow(m_dimentions.y, 2);
					float finalCal = xCal + yCal;
					if (finalCal <= 1.0f)
					{
						return true;
					}
				}
				return false;
			}
            case eShape.Square:
                {
                    Vector3 center = m_transform.position;
                    float halfW = m_dimentions.x / 2.0f;
                    float halfH = m_dimentions.y / 2.0f;
                    if (pos.x < (center.x - halfW) || pos.x > (center.x + halfW) || pos.y < (center.y - halfH) || pos.y > (center.y + halfH))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
        }

        return false;
    }

    protected override void OnDrawGizmosSelected() 
    {
        Gizmos.color = Color.red;
        switch(m_shape)
        {
            case (eShape.Circle):
                if(m_rollupGraphicsTransform) {
					Vector3 followObjectPosition = base.transform.position;
					followObjectPosition += m_rollupGraphicsTransform.localPosition;
                	Helper.DrawCircle(followObjectPosition, m_dimentions.x, m_dimentions.y, Color.red);
                } else {
                	Helper.DrawCircle(base.transform.position, m_dimentions.x, m_dimentions.y, Color.red);
                }

                if(m_effect == null)
                    return;
                for(int i = 0; i < m_effect.Length; ++i)
                    Helper.DrawCircle(base.transform.position, m_effect[i].m_dimentions.x, m_effect[i].m_dimentions.y, EffectColour(m_effect[i].effect));
                break;
            case (eShape.Square):
                Gizmos.DrawWireCube(base.transform.position, new Vector3(m_dimentions.x, m_dimentions.y, 0.0f));
                for(int i = 0; i < m_effect.Length; ++i)
                {
                    Color oldCol = Gizmos.color;
                    Gizmos.color = EffectColour(m_effect[i].effect);
                    Gizmos.DrawWireCube(base.transform.position, new Vector3(m_effect[i].m_dimentions.x, m_effect[i].m_dimentions.y, 0.0f));
                    Gizmos.color = oldCol;
                }
                break;
        }
    }

    /// <summary>
    /// Grows the hit size by t = elapsed / m_timeToFullSize, capped at 1, so 0.25 s with 1 is a
    /// quarter of the way, and moves m_moveSpeed per second to the right for the player or to the
    /// left otherwise.
    /// </summary>
    private void UpdateMove()
    {
		float time = Time.time - m_tCastTime;
		float t = time / m_timeToFullSize;
		t = Mathf.Min(t, 1f);
		m_dimentions = Vector2.Lerp(m_minScaleVector, m_maxScaleVector, t);
		if(m_controller == UnitControl.Player)
			m_transform.position = new Vector3(m_transform.position.x + (m_moveSpeed * Time.deltaTime), m_transform.position.y, m_transform.position.z);
		else
			m_transform.position = new Vector3(m_transform.position.x - (m_moveSpeed * Time.deltaTime), m_transform.position.y, m_transform.position.z);
	}

	/// <summary>
	/// One loop over the longer count tries corpse i, then unit i, at each index, so both lists are
	/// covered when their lengths differ.
	/// </summary>
	private void UpdatePickup()
	{
		int corpseLength = m_corpses.Count;
		int armyLength = m_targetArmy.Count;
		int len = corpseLength > armyLength ? corpseLength : armyLength;
		for( int i = 0; i < len; ++i )
		{
			// corpses first, then army
			if( i < corpseLength )
				TryPickup( m_corpses[i] );
			if( i < armyLength )
				TryPickup( m_targetArmy[i] );
		}
	}

	/// <summary>
	/// Orbits each carried entity around the ball, e.g. 360 degrees per second at 0.02 s is 7.2
	/// degrees per frame, then shifts it by the ball's X step. Dead or grounded units are skipped;
	/// corpses, which have no Unit, always move.
	/// </summary>
	private void UpdateUnits()
	{
		Vector3 followObjectPosition = m_transform.position;
		if(m_rollupGraphicsTransform) {
			followObjectPosition += m_rollupGraphicsTransform.localPosition;
		}

		Vector3 origPoint;
		Vector3 rotatedPoint;
		float oldZ = m_transform.position.z + 1f;

		float rotationAngle_rad = this.m_rollSpeedRad * Time.deltaTime;
		// moveSpeed is multiplied by deltaTime where it is applied below.
		float moveSpeed = m_moveSpeed;

		if(m_controller != UnitControl.Player)
		{
			rotationAngle_rad = -rotationAngle_rad;
			moveSpeed = -moveSpeed;
		}

		// The matrix rotates by the negated angle, so a positive roll speed turns entities
		// clockwise for the player, matching a ball rolling toward +X, and counter-clockwise for
		// others.
		float cosTheta = Mathf.Cos(-rotationAngle_rad);
		float sinTheta = Mathf.Sin(-rotationAngle_rad);

		foreach(Entity entity in this.m_entities)
		{
			if(entity.Unit != null)
				if( !entity.Unit.Alive || !entity.Effectable.Airborne)
					continue;
			origPoint = entity.transform.position;

			// follow rotation
			rotatedPoint.x = (cosTheta * (origPoint.x - followObjectPosition.x)) - (sinTheta * (origPoint.y - followObjectPosition.y)) + followObjectPosition.x;
			rotatedPoint.y = (sinTheta * (origPoint.x - followObjectPosition.x)) + (cosTheta * (origPoint.y - followObjectPosition.y)) + followObjectPosition.y;
			rotatedPoint.z = oldZ;

			// fake forward motion
			rotatedPoint.x += moveSpeed * Time.deltaTime;

			// rotation
			Vector3 radialVector = rotatedPoint - followObjectPosition;
			Quaternion newRotation = Quaternion.identity;
			newRotation.SetLookRotation( Vector3.forward, radialVector );
			entity.m_pivotCenter.transform.rotation = newRotation;

			entity.transform.position = rotatedPoint;
			rotatedPoint.z += .2f;
			entity.m_pivotCenter.transform.position = rotatedPoint;
		}
	}

	/// <summary>
	/// Does nothing until the time-up flag is set, the end X is passed in the direction of travel,
	/// or a boss has been hit. Then it releases everything, plays the end debris and sounds, and
	/// either parks the skill as persisting or returns it to the pool.
	/// </summary>
	private void UpdateSkillEnd(bool in_timeUp = false)
	{
		if( in_timeUp
		||  (m_controller == UnitControl.Player && m_transform.position.x > m_endXValue) 
		||  (m_controller != UnitControl.Player && m_transform.position.x < m_endXValue)
		||  m_hitBoss != null)
		{
			Vector3 pos = m_transform.position;
			int c = m_postEffect.Length;

			// boss hit
			if(m_hitBoss != null)
			{
				for(int i = 0; i < c; i++)
				{
					if(m_postEffect[i].effect == eEffect.Damage)
					{
						m_hitBoss.Effectable.ApplyEffect(m_postEffect[i], pos);
						break;
					}
				}
			}

			Entity ent = null;
			// Walks backwards so RemoveAt does not shift entries not yet visited; each entity gets
			// all post effects and has its orbit rotation reset.
			for(int i = m_entities.Count - 1; i >= 0; --i)
			{
				ent = m_entities[i];
				for(int j = 0; j < c; ++j)
				{
					ent.Effectable.ApplyEffect(m_postEffect[j], pos);
				}
				ent.m_pivotCenter.transform.rotation = Quaternion.identity;
				m_entities.RemoveAt(i);
			}

			for(int i = m_shadowRenderers.Count - 1; i >= 0; i--)
			{
				m_shadowRenderers[i].enabled = true;
				m_shadowRenderers.RemoveAt(i);
			}

			if(m_star) m_star.GetComponent<Animator>().speed = 1f;

			if (m_postSkillDebris != string.Empty)
			{
				GameObject debris = m_poolManager.Get(m_postSkillDebris);
				if(debris)
				{
					debris.SetActive(true);
					debris.transform.position = new Vector3(m_transform.position.x, m_transform.position.y + .2f, Z_POS_DEBRIS);

					if(m_controller == UnitControl.AI) {
						debris.transform.rotation = Quaternion.Euler(Vector3.up * 180);
					}
				}
			}
			
			if(m_onCastSoundEventName != string.Empty) {
				EventAudio closeLoop = new EventAudio(m_onCastSoundEventName + "Loop", EventAudio.AudioAction.Stop);
				EventManager.Instance.AddEvent(closeLoop.AsEvent);

				EventAudio e = new EventAudio(m_onCastSoundEventName + "End", m_transform);
				EventManager.Instance.AddEvent(e.AsEvent);
			}

			if(m_persists)
			{
				if(m_animation)
					m_animation.SetActive(false);
				m_persisting = true;
				Vector3 p = m_transform.position;
				m_transform.position = new Vector3(p.x, p.y, Z_POS_PERSIST);
			}
			else if(GetComponent<PoolObject>())
				m_poolManager.Return(gameObject);
		}
	}

	private bool ListHasEnt(Entity in_ent)
	{
		foreach(var ent in m_entities)
		{
			if(ent == in_ent)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Inside the shape, a boss is only recorded for UpdateSkillEnd and is neither carried nor
	/// given m_effect. Any other entity is added once, with its skeleton shadow hidden and saved,
	/// and gets ApplySkillToUnit on every frame it overlaps.
	/// </summary>
	private void TryPickup(Entity in_ent)
	{
		Renderer shadow = null;
		Skeleton skele = null;
		if( InSkill( in_ent.transform.position ) )
		{

			if(in_ent.Boss != null)
			{
				m_hitBoss = in_ent.Boss;
				return;
			}

			if( ! ListHasEnt( in_ent ) )
			{
				m_entities.Add(in_ent);
				skele = in_ent.m_entity.GetComponent<Skeleton>();
				if(skele != null) 
				{
					shadow = skele.m_shadow.GetComponent<Renderer>();
					if(shadow)
					{
						shadow.enabled = false;
						m_shadowRenderers.Add(shadow);
						shadow = null;
					}
				}
			}

			ApplySkillToUnit( in_ent );
		}
	}
}
