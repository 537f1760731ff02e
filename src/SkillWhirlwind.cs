/*
 * A whirlwind wanders by sine-scaled random steps and captures entities that enter its shape. It
 * lifts them in a swaying path until they reach m_throwPoint's height, where m_postEffect is
 * applied and they are dropped. While Casted, each frame runs UpdateMove, UpdatePickup, then
 * UpdateUnits. The m_can flags, set from outside, block movement in a direction. ExplodeAll
 * applies the post effects to every entity still airborne and empties the list.
 */
using UnityEngine;
using Briteto;
using System.Collections.Generic;

/// <summary>
/// The entity is drawn at the whirlwind's position minus offset. direction is the current
/// horizontal drift within -1..1, accum is its signed rate of change, and flagged marks the entry
/// for removal after the update loop.
/// </summary>
[System.Serializable]
public class WhirlwindEnt {
	public Entity ent;
	public float direction;
	public float accum;
	public bool flagged;
	public Vector3 offset = Vector3.zero;
	public bool infront = true;
	public WhirlwindEnt(Entity e, Vector3 o){ ent = e; offset = o; }
}

public class SkillWhirlwind : Skill
{
	public Transform m_throwPoint;

	public float m_suckSpeedY = 2f;
	public float m_suckSpeedX = 3f;
	public float m_txSpeed = 2f;
	public float m_tySpeed = 2f;
	public Transform m_boundsLeft;
	public Transform m_boundsRight;

	public bool m_canRight = true;
	public bool m_canLeft = true;
	public bool m_canUp = true;
	public bool m_canDown = true;

	public Vector2 m_xSpeed;
	public Vector2 m_ySpeed;

	public Effect[] m_postEffect;

	private float castTime;
	/// <summary>
	/// Local position captured in SkillAwake and restored by Reset.
	/// </summary>
	private Vector3 c_position = Vector3.zero;

	private List<WhirlwindEnt> m_entities = new List<WhirlwindEnt>();

	protected override void SkillAwake()
	{
		c_position = transform.localPosition;
	}

	public override void SkillUpdate()
	{
		base.SkillUpdate();
		if(m_curState == State.Casted)
		{
			UpdateMove();
			UpdatePickup();
			UpdateUnits();
		}
	}

	public override void Cast(UnitControl skillControl = UnitControl.Player)
	{
		base.Cast(skillControl);
		castTime = Time.time;
	}

	public override void UpdateLayer()
	{
		if(!m_layering) {
			return;
		} 

		Vector3 pos = transform.position;
		transform.position = new Vector3(pos.x, pos.y, m_settings.SortLayer(pos) - .1f);
	}

	/// <summary>
	/// Restores the starting local position, deactivates the object and stops the looping sound.
	/// </summary>
	public override void Reset()
	{
		base.Reset();
		transform.localPosition = c_position;
		gameObject.SetActive(false);
		EventAudio closeLoop = new EventAudio(m_onCastSoundEventName + "Loop", EventAudio.AudioAction.Stop);
		EventManager.Instance.AddEvent(closeLoop.AsEvent);
	}

	public override void PreSkillFinish()
	{
		// end event
		EventAudio closeLoop = new EventAudio(m_onCastSoundEventName + "Loop", EventAudio.AudioAction.Stop);
		EventManager.Instance.AddEvent(closeLoop.AsEvent);
		
		EventAudio e = new EventAudio(m_onCastSoundEventName + "End", m_transform);
		EventManager.Instance.AddEvent(e.AsEvent);
	}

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
	/// Each axis step is a random speed from its range, times the sine of elapsed time times its
	/// frequency, times frame time. With m_txSpeed 2, at 0.785 s the sine is 1, a full step right;
	/// Y is subtracted. The m_can flags then cancel any step in a blocked direction.
	/// </summary>
	private void UpdateMove()
	{
		float x = Mathf.Sin((Time.time-castTime)*m_txSpeed);
		float y = Mathf.Sin((Time.time-castTime)*m_tySpeed);

		var curPos = transform.position;
		var newPos = new Vector3(
			curPos.x + (UnityEngine.Random.Range(m_xSpeed.x, m_xSpeed.y) * x * Time.deltaTime),
			curPos.y - (UnityEngine.Random.Range(m_ySpeed.x, m_ySpeed.y) * y * Time.deltaTime),
			curPos.z
			);

		if( ! m_canRight && newPos.x > curPos.x)
			newPos.Set(curPos.x, newPos.y, newPos.z);
		if( ! m_canLeft && newPos.x < curPos.x)
			newPos.Set(curPos.x, newPos.y, newPos.z);
		if( ! m_canDown && newPos.y < curPos.y)
			newPos.Set(newPos.x, curPos.y, newPos.z);
		if( ! m_canUp && newPos.y > curPos.y)
			newPos.Set(newPos.x, curPos.y, newPos.z);

		transform.position = newPos;
	}

	private void UpdatePickup()
	{
		Unit[] units = null;
		Corpse[] corpses = m_armyManager.m_corpses.ToArray();

		// With friendly fire every unit is a target; otherwise only the opposite controller's army
		// is.
		UnitControl targetControl = m_settings.m_friendlyFire 
			? UnitControl.Both 
				: (m_controller == UnitControl.Player) 
					? UnitControl.AI 
						: UnitControl.Player;

		units = m_armyManager.GetArmy(targetControl);
		
		int cLen = corpses.Length;
		int uLen = units.Length;
		int len = Mathf.Max(cLen, uLen);

		for(int i = 0; i < len; ++i)
		{
			// corpses first, then army
			if(i < cLen)
				TryPickup(corpses[i]);
			if(i < uLen)
				TryPickup(units[i]);
		}
	}

	private void UpdateUnits()
	{
		bool needsCleaning = false;
		Entity ent = null;
		Transform entTransform = null;
		foreach(WhirlwindEnt ww in m_entities)
		{
			if (ww.flagged) {
				needsCleaning = true;
				continue;
			}
			ent = ww.ent;
			if( ! ent.Effectable.Airborne || ( ent.Unit != null && ! ent.Unit.Alive))
				continue;

			entTransform = ent.transform;

			Vector3 origPoint = transform.position;

			// suck
			ww.offset = new Vector3 (ww.offset.x + (ww.direction * m_suckSpeedX * Time.deltaTime), ww.offset.y - (m_suckSpeedY * Time.deltaTime), ww.offset.z);
			// Offset Y drops by m_suckSpeedY per second, so the entity rises; one caught 1 unit
			// below the center is level with it after 0.5 s at speed 2.
			Vector3 suckPoint = new Vector3 (origPoint.x - ww.offset.x, origPoint.y - ww.offset.y, ent.transform.position.z);

			// Reaching the bound in accum's direction flips accum, zeroes direction and toggles
			// infront, reversing the drift.
			if ((ww.accum < 0f && ww.offset.x + transform.position.x <= m_boundsLeft.position.x) || (ww.accum > 0f && ww.offset.x + transform.position.x >= m_boundsRight.position.x)) {
				ww.infront = !ww.infront;
				ww.accum = -1 * ww.accum;
				ww.direction = 0f;
			}
			ww.direction = Mathf.Clamp(ww.direction + (ww.accum * Time.deltaTime), -1f, 1f);

			ent.transform.position = suckPoint;
			// Airborne rotation turns one full turn per second, about the skeleton pivot or about
			// Z; otherwise the entity rocks, and the sign of sin(timer) sets the swing direction.
			if (ent.Effectable.m_applyAirborneRotation) {
				if( ent.Effectable.m_masterSkeleton )
				{
					Helper.RotateAroundPoint( ref entTransform, ent.Effectable.m_masterSkeleton.m_pivot.position, 2 * Mathf.PI * Time.deltaTime );
				}
				else
				{
					Vector3 rotation = entTransform.eulerAngles;
					entTransform.eulerAngles = new Vector3(rotation.x, rotation.y, rotation.z + (360 * Time.deltaTime));
				}
			} else {
				float timer = ent.Effectable.AirborneRockingTimer;
				timer += Time.deltaTime;
				float angle = (Effectable.AIRBORNE_ROCKING_TARGET_ANGLE * Time.deltaTime) * (Mathf.Sin(timer) > 0f ? 1 : -1);
				entTransform.Rotate(Vector3.forward, angle);

				ent.Effectable.AirborneRockingTimer = timer;
			}
			ent.Effectable.UpdateAirborneShadow(transform.position.y, suckPoint);

			if(suckPoint.y >= m_throwPoint.position.y) {
				ww.flagged = true;
				needsCleaning = true;

				Vector3 rotation = entTransform.eulerAngles;
				entTransform.eulerAngles = new Vector3(rotation.x, rotation.y, 0f);

				for(int i = 0; i < m_postEffect.Length; ++i)
					ent.Effectable.ApplyEffect(m_postEffect[i], transform.position);
			}
		}

		// Removal waits until after the foreach, because changing the list inside it would throw.
		if(needsCleaning)
		{
			for(int i = m_entities.Count - 1; i >= 0; --i) {
				if(m_entities[i].flagged) {
					m_entities.RemoveAt(i);
				}
			}
		}
	}

	private bool ListHasEnt(Entity in_ent)
	{
		foreach(WhirlwindEnt ww in m_entities)
		{
			if(ww.ent == in_ent)
				return true;
		}
		return false;
	}

	/// <summary>
	/// A new entry starts with zero drift and accum -1 if the entity is right of center, else +1;
	/// ApplySkillToUnit then runs on every frame the entity overlaps.
	/// </summary>
	private void TryPickup(Entity in_ent)
	{
		if( InSkill( in_ent.transform.position ) )
		{
			if( ! ListHasEnt( in_ent ) ) {
				m_entities.Add( new WhirlwindEnt(in_ent, (transform.position - in_ent.transform.position)));

				m_entities[m_entities.Count - 1].direction = 0f;
				float dir = in_ent.transform.position.x > transform.position.x ? -1f : 1f;
				m_entities[m_entities.Count - 1].accum = dir;
			}

			ApplySkillToUnit( in_ent );
		}
	}

	/// <summary>
	/// Removes every entry, but only airborne entities have their Z rotation cleared and get the
	/// post effects.
	/// </summary>
	public void ExplodeAll() {
		for(int i = m_entities.Count - 1; i>= 0; --i)
		{
			if(m_entities[i].ent.Effectable.Airborne)
			{
				var r = m_entities[i].ent.transform.eulerAngles;
				m_entities[i].ent.transform.eulerAngles = new Vector3(r.x, r.y, 0f);
				
				for(int j = 0; j < m_postEffect.Length; ++j)
					m_entities[i].ent.Effectable.ApplyEffect(m_postEffect[j], transform.position);
			}
			m_entities.RemoveAt(i);
		}
	}
}
