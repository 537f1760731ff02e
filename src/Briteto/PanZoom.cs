/*
 * Drives a 2D map camera, the transform found as "tk2dMapCamera", from touch input: a drag pans
 * it, a two-finger pinch zooms it by scaling it, and a released drag keeps gliding with a decaying
 * velocity. Each Update first reads all queued CashShop, InspectBattle and GameCanSave events from
 * EventManager. A MoveMap event then moves the camera at once or tweens it, and input is skipped
 * for that frame. Otherwise UpdateInput, UpdateZoomFactor and UpdateCameraPosition run in that
 * order, and the position is clamped to the background. UpdateInput writes the touch positions,
 * zoomMultiplier and releaseVelocity fields that the later steps read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Briteto
{
	public class PanZoom : MonoBehaviour
	{
		public Transform target;
		public MeshRenderer background;
		/// <summary>
		/// Becomes true only after the tracked finger moves more than dist from where it went down,
		/// and is cleared on touch begin, release and programmatic pans.
		/// </summary>
		public bool allowPanning;
		/// <summary>
		/// Reset every frame, then set when a touch or a zoom is processed.
		/// </summary>
		public bool inputHappened;
		/// <summary>
		/// While above zero, UpdateInput ignores touches; the InputLocks property keeps the count
		/// from going below zero.
		/// </summary>
		public int inputLocks;
		/// <summary>
		/// Follows the last CashShop Opened or Closed event seen.
		/// </summary>
		public bool screenOpen;

		/// <summary>
		/// x is the smallest allowed scale, computed in Start; y is the largest, 1.
		/// </summary>
		private Vector2 zoomBounds;
		private Vector2 backGroundExtents;
		private Camera m_camera;
		private tk2dCamera tkCamera;
		/// <summary>
		/// Both touch positions hold screen coordinates with x and y negated.
		/// </summary>
		private Vector2 touchPositionLast;
		private Vector2 touchPositionCurr;
		private Vector2 targetZoomScreenPosition;
		/// <summary>
		/// World units per second, averaged from recent drag samples and applied as a glide once no
		/// drag delta remains.
		/// </summary>
		private Vector2 releaseVelocity;
		private Vector2 onDownPosition;
		private float zoomTarget;
		private int touchCount;
		/// <summary>
		/// -1 means no finger is being tracked.
		/// </summary>
		private int firstTouchFingerId;
		/// <summary>
		/// Zero means no zoom this frame; otherwise the ratio of the current pinch distance to the
		/// distance when the pinch began.
		/// </summary>
		private float zoomMultiplier;
		private float pinchDistanceBegin;
		private float zoomFactorBegin;
		private EventManager eventM;

		public float zoomSpeed = 0.5f;
		public float dist = 1f;
		/// <summary>
		/// Caps the speed of each drag sample, in world units per second.
		/// </summary>
		private float maxScrollVelocity = 200f;
		/// <summary>
		/// Drag samples from roughly the last 0.1 seconds, averaged on release.
		/// </summary>
		private List<DeltaVelocity> previousVelocities = new List<DeltaVelocity>();

		public int InputLocks
		{
			get { return inputLocks; }
			set { inputLocks = Mathf.Max( value, 0 ); }
		}

		void Start()
		{
			eventM = EventManager.Instance;
			m_camera = Camera.main;
			tkCamera = m_camera.GetComponent<tk2dCamera>();
			target = GameObject.Find( "tk2dMapCamera" ).transform;
			backGroundExtents = background.bounds.extents;

			float minZoom = 0.5f;
			// The world point of the viewport's top-right corner, at the background's z as
			// distance.
			Vector3 topRight = m_camera.ViewportToWorldPoint( new Vector3( 1f, 1f, background.transform.position.z ) );
			// Example: topRight.x 5 and a 20-wide, taller-than-wide background give 10 / 19.95 ≈
			// 0.5013.
			if( background.bounds.size.x <= background.bounds.size.y )
				minZoom = topRight.x * 2f / ( background.bounds.size.x - 0.05f );
			else
				minZoom = topRight.y * 2f / background.bounds.size.y;

			// Rounds up to three decimals, then adds 0.001: 0.5013 becomes 0.502, and the lower
			// bound is 0.503.
			minZoom = Mathf.Ceil( minZoom * 1000f ) / 1000f;
			zoomBounds = new Vector2( minZoom + 0.001f, 1f );
			// The camera starts at the largest scale, 1.
			zoomMultiplier = zoomBounds.y;
			target.localScale = new Vector3( zoomMultiplier, zoomMultiplier, 1f );
		}

		void Update()
		{
			// All queued shop events are read, so the last one decides screenOpen.
			while( eventM.HasEvent( eEvent.CashShop, GetInstanceID() ) )
			{
				EventCashShop shopEvent = (EventCashShop)eventM.NextEvent( eEvent.CashShop, GetInstanceID() );
				switch( shopEvent.m_action )
				{
				case uiEventAction.Opened:
					screenOpen = true;
					break;
				case uiEventAction.Closed:
					screenOpen = false;
					break;
				}
			}

			while( eventM.HasEvent( eEvent.InspectBattle, GetInstanceID() ) )
			{
				EventInspectBattle battleEvent = (EventInspectBattle)eventM.NextEvent( eEvent.InspectBattle, GetInstanceID() );
				switch( battleEvent.m_action )
				{
				case uiEventAction.Opened:
				case uiEventAction.Closed:
					break;
				case uiEventAction.Accepted:
					// The tk2d camera stays disabled until a GameCanSave or MoveMap event enables
					// it again.
					if( tkCamera && tkCamera.enabled )
						tkCamera.enabled = false;
					break;
				}
			}

			while( eventM.HasEvent( eEvent.GameCanSave, GetInstanceID() ) )
			{
				eventM.NextEvent( eEvent.GameCanSave, GetInstanceID() );
				if( tkCamera && !tkCamera.enabled )
					tkCamera.enabled = true;
			}

			inputHappened = false;

			if( eventM.HasEvent( eEvent.MoveMap, GetInstanceID() ) )
			{
				if( tkCamera && !tkCamera.enabled )
					tkCamera.enabled = true;

				// Only the last event in the array is acted on.
				Event[] events = eventM.GetEvents( eEvent.MoveMap, GetInstanceID() );
				EventMapMove moveEvent = events[events.Length - 1] as EventMapMove;
				// A target transform's position replaces m_position, and the offset is added
				// after.
				if( moveEvent.m_target != null )
					moveEvent.m_position = moveEvent.m_target.position;
				moveEvent.m_position += moveEvent.m_offset;
				// Stops any glide so it doesn't fight the programmatic move.
				releaseVelocity = Vector2.zero;

				if( moveEvent.m_transitionTime == 0f )
				{
					TeleportCamera( moveEvent.m_position );
					if( moveEvent.m_lockTime != 0f || moveEvent.m_moveEndCallback != null )
						StartCoroutine( OnEnd_CameraPan( moveEvent.m_lockTime, moveEvent.m_moveEndCallback, moveEvent.m_callbackDelay ) );
				}
				else
				{
					PanCamera( moveEvent.m_position, moveEvent.m_transitionTime, moveEvent.m_lockTime, moveEvent.m_moveEndCallback, moveEvent.m_callbackDelay );
				}
				// Skips input, zoom and clamping for this frame.
				return;
			}

			// While the shop is open no touch input or camera move runs behind it.
			if( screenOpen )
				return;

			UpdateInput();
			UpdateZoomFactor();
			UpdateCameraPosition();
			target.localPosition = ClampCameraToExtents( target.localPosition );
		}

		void UpdateInput()
		{
			// Cleared first so UpdateZoomFactor does nothing unless a pinch sets it below.
			zoomMultiplier = 0f;
			if( InputLocks > 0 )
			{
				// No pan delta either, so the last unlocked frame's drag does not keep moving the
				// camera.
				touchPositionLast = touchPositionCurr;
				return;
			}

			float deltaTime = Time.deltaTime;
			touchCount = Input.touchCount;

			if( touchCount <= 0 )
			{
				// With no touch, the mouse position is stored with last equal to current, so
				// UpdateCameraPosition sees no drag delta.
				touchPositionCurr = new Vector2( -Input.mousePosition.x, -Input.mousePosition.y );
				touchPositionLast = touchPositionCurr;
				firstTouchFingerId = -1;
			}

			if( touchCount > 0 )
			{
				inputHappened = true;
				Touch firstTouch = Input.touches[0];
				Vector2 firstPrevPosition = firstTouch.position - firstTouch.deltaPosition;
				// Equals minus deltaPosition; it is only used in the pinch dot product below.
				Vector2 firstDelta = firstPrevPosition - firstTouch.position;
				TouchPhase phase = firstTouch.phase;
				int fingerId = firstTouch.fingerId;

				if( phase == TouchPhase.Began )
				{
					touchPositionCurr = new Vector2( -firstTouch.position.x, -firstTouch.position.y );
					touchPositionLast = touchPositionCurr;
					previousVelocities.Clear();
					previousVelocities.TrimExcess();
					releaseVelocity = Vector2.zero;
					firstTouchFingerId = firstTouch.fingerId;
					allowPanning = false;
					onDownPosition = touchPositionCurr;
				}
				else if( phase == TouchPhase.Ended || phase == TouchPhase.Canceled )
				{
					// An empty sample list makes this a 0/0 division, giving NaN components, which
					// UpdateCameraPosition's checks treat as no glide.
					if( fingerId == firstTouchFingerId )
					{
						foreach( DeltaVelocity deltaVelocity in previousVelocities )
							releaseVelocity += deltaVelocity.velocity;
						releaseVelocity /= previousVelocities.Count;
						allowPanning = false;
					}
					else
					{
						// A different finger lifting cancels any glide.
						releaseVelocity = Vector2.zero;
					}
				}
				else if( firstTouchFingerId == -1 )
				{
					// A touch seen mid-gesture with no tracked finger, such as one that began
					// while input was locked, is adopted as if it had just begun.
					touchPositionCurr = new Vector2( -firstTouch.position.x, -firstTouch.position.y );
					touchPositionLast = touchPositionCurr;
					previousVelocities.Clear();
					previousVelocities.TrimExcess();
					releaseVelocity = Vector2.zero;
					firstTouchFingerId = firstTouch.fingerId;
					allowPanning = false;
					onDownPosition = touchPositionCurr;
				}
				else if( fingerId == firstTouchFingerId )
				{
					touchPositionLast = touchPositionCurr;
					touchPositionCurr = new Vector2( -firstTouch.position.x, -firstTouch.position.y );

					if( !allowPanning )
					{
						// Measured from the previous position; with dist 1, a 2-pixel move enables
						// panning on the next frame.
						Vector2 fromDown = touchPositionLast - onDownPosition;
						float distance = fromDown.magnitude;
						if( distance > dist )
							allowPanning = true;
					}

					if( allowPanning )
					{
						Vector3 lastWorld = m_camera.ScreenToWorldPoint( touchPositionLast );
						Vector3 currWorld = m_camera.ScreenToWorldPoint( touchPositionCurr );
						lastWorld -= currWorld;
						Vector2 velocity = new Vector2( lastWorld.x, lastWorld.y );
						// Keeps the direction and caps the length: 0.5 world units in 1/60 s is 30
						// per second, under the 200 cap.
						float speed = Mathf.Min( velocity.magnitude / deltaTime, maxScrollVelocity );
						velocity.Normalize();
						velocity *= speed;

						// Samples older than 0.1 s are dropped so the release glide reflects only
						// the end of the drag.
						List<DeltaVelocity> expired = new List<DeltaVelocity>();
						for( int i = 0; i < previousVelocities.Count; i++ )
						{
							previousVelocities[i].aliveTime += deltaTime;
							if( previousVelocities[i].aliveTime > 0.1f )
								expired.Add( previousVelocities[i] );
						}
						foreach( DeltaVelocity deltaVelocity in expired )
							previousVelocities.Remove( deltaVelocity );

						previousVelocities.Add( new DeltaVelocity( velocity ) );
					}
				}

				if( touchCount >= 2 )
				{
					inputHappened = true;
					Touch secondTouch = Input.touches[1];
					// Dropping the samples means a pinch never ends in a glide.
					previousVelocities.Clear();
					previousVelocities.TrimExcess();
					Vector2 secondPrevPosition = secondTouch.position - secondTouch.deltaPosition;
					Vector3 pinch = firstTouch.position - secondTouch.position;
					Vector3 pinchViewport = m_camera.ScreenToViewportPoint( pinch );

					if( secondTouch.phase == TouchPhase.Began )
					{
						// Later zooms are relative to this distance and to the scale when the
						// second finger went down.
						pinchDistanceBegin = pinchViewport.magnitude;
						zoomFactorBegin = target.localScale.x;
					}
					else if( firstTouch.phase == TouchPhase.Moved || secondTouch.phase == TouchPhase.Moved )
					{
						Vector2 secondDelta = secondPrevPosition - secondTouch.position;
						// Zooms only when the fingers move in opposite or perpendicular
						// directions; both moving right gives a positive dot and no zoom.
						if( Vector2.Dot( firstDelta, secondDelta ) <= 0f )
						{
							if( pinchDistanceBegin > 0f )
								zoomMultiplier = pinchViewport.magnitude / pinchDistanceBegin;
							else
								zoomMultiplier = 1f;
							targetZoomScreenPosition = ( firstTouch.position + secondTouch.position ) / 2f;
						}
						if( zoomMultiplier != 0f )
							touchPositionLast = touchPositionCurr;
					}
					else if( secondTouch.phase == TouchPhase.Ended )
					{
						// Prevents a pan jump when the second finger lifts.
						touchPositionLast = touchPositionCurr;
					}
				}
			}
			else
			{
				touchPositionLast = touchPositionCurr;
				firstTouchFingerId = -1;
			}
		}

		void UpdateZoomFactor()
		{
			if( zoomMultiplier != 0f )
			{
				inputHappened = true;
				Vector3 zoomPoint = m_camera.ScreenToWorldPoint( new Vector3( targetZoomScreenPosition.x, targetZoomScreenPosition.y, 0f ) );
				zoomPoint.z = target.transform.position.z;

				float scale = target.localScale.x;
				float scaleChange = scale;
				// Example: begin scale 0.8 times 1.5 is 1.2, clamped to 1, so scaleChange is 1
				// minus the old scale.
				scale = Mathf.Clamp( zoomFactorBegin * zoomMultiplier, zoomBounds.x, zoomBounds.y );
				scaleChange = scale - scaleChange;
				target.localScale = new Vector3( scale, scale, 1f );
				tkCamera.UpdateCameraMatrix();

				// The target.position terms cancel, so focus is the world point under the pinch
				// midpoint.
				Vector3 focus = target.position + ( zoomPoint - target.position );
				Vector3 direction = Vector3.zero;
				if( scaleChange != 0f )
					direction = new Vector3( -focus.x, -focus.y, 0f );
				// Example: focus (3, 1) and scaleChange 0.1 move the camera by (-0.6, -0.2).
				Vector3 offset = direction * 2f;
				offset *= scaleChange;
				target.transform.position += offset;

				// Re-read after zooming because ClampCameraToExtents uses these extents.
				backGroundExtents = background.bounds.extents;
			}
		}

		void UpdateCameraPosition()
		{
			Vector2 delta = touchPositionCurr - touchPositionLast;
			// The NaN check keeps invalid values from reaching the camera transform.
			if( delta.sqrMagnitude > 0f && !float.IsNaN( delta.sqrMagnitude ) )
			{
				if( allowPanning )
				{
					Vector3 curr = new Vector3( touchPositionCurr.x, touchPositionCurr.y, 0f );
					Vector3 last = new Vector3( touchPositionLast.x, touchPositionLast.y, 0f );
					curr = m_camera.ScreenToWorldPoint( curr );
					last = m_camera.ScreenToWorldPoint( last );
					Vector3 movement = last - curr;
					movement.z = 0f;
					MoveCameraPosition( movement );
				}
			}
			else if( releaseVelocity.sqrMagnitude > 0f && !float.IsNaN( releaseVelocity.sqrMagnitude ) )
			{
				float deltaTime = Time.deltaTime;
				Vector3 movement = new Vector3( releaseVelocity.x * deltaTime, releaseVelocity.y * deltaTime, 0f );
				// Decays by 0.95 per 1/60 s regardless of frame rate: at 30 fps each frame
				// multiplies by 0.95² = 0.9025.
				releaseVelocity *= Mathf.Pow( 0.95f, 60f * deltaTime );
				MoveCameraPosition( movement );
			}
		}

		void MoveCameraPosition( Vector3 movement )
		{
			// Steps of 0.01 or less are ignored, so a decayed glide stops moving.
			if( movement.magnitude > 0.01f )
			{
				Rect screenExtents = tkCamera.ScreenExtents;
				Vector3 backgroundSize = background.bounds.size;
				// An axis is frozen when the background is less than 0.1 wider or taller than the
				// visible area.
				if( backgroundSize.x - screenExtents.width < 0.1f )
					movement.x = 0f;
				if( backgroundSize.y - screenExtents.height < 0.1f )
					movement.y = 0f;
				target.transform.Translate( -movement );
			}
		}

		/// <summary>
		/// Example: x 0, extents.x 10, xMin -12 gives left -10 &gt; -12, so offsetX is -2. Left is
		/// checked before right and top before bottom, so when both sides are out of range only the
		/// first is corrected.
		/// </summary>
		Vector3 ClampCameraToExtents( Vector3 targetPos )
		{
			float left = targetPos.x - backGroundExtents.x;
			float right = targetPos.x + backGroundExtents.x;
			float top = targetPos.y + backGroundExtents.y;
			float bottom = targetPos.y - backGroundExtents.y;
			Rect screenExtents = tkCamera.ScreenExtents;
			float offsetX = 0f;
			float offsetY = 0f;

			if( left > screenExtents.xMin )
				offsetX = screenExtents.xMin - left;
			else if( right < screenExtents.xMax )
				offsetX = screenExtents.xMax - right;

			if( top < screenExtents.yMax )
				offsetY = screenExtents.yMax - top;
			else if( bottom > screenExtents.yMin )
				offsetY = screenExtents.yMin - bottom;

			return new Vector3( targetPos.x + offsetX, targetPos.y + offsetY, targetPos.z );
		}

		void TeleportCamera( Vector2 newPosition )
		{
			// The camera is always placed at z -50.
			target.position = ClampCameraToExtents( new Vector3( newPosition.x, newPosition.y, -50f ) );
		}

		void PanCamera( Vector2 position, float transitionTime, float lockViewTime = 0f, EventCallback moveEndCallback = null, float delay = 0f )
		{
			// Cancels pending OnEnd_CameraPan callbacks and any other coroutine on this component.
			StopAllCoroutines();
			allowPanning = false;

			EffectManager.TransformData data = new EffectManager.TransformData();
			data.transformType = EffectManager.TransformData.TransformType.Move;
			data.transitionType = EffectManager.TransformData.TransitionType.Smooth;
			data.duration = transitionTime;
			data.points = new Vector3[2];
			data.points[0] = target.position;
			data.points[1] = ClampCameraToExtents( new Vector3( position.x, position.y, -50f ) );

			if( transitionTime == 0f )
			{
				StartCoroutine( OnEnd_CameraPan( 0f, moveEndCallback, delay ) );
				target.position = data.points[1];
			}
			else
			{
				EffectManager.Transform( this, target.gameObject, data, 0f );
				// Example: transition 1 s, lock 0.5 s and delay 0.2 s call the callback after 1.7
				// s.
				StartCoroutine( OnEnd_CameraPan( transitionTime + lockViewTime, moveEndCallback, delay ) );
			}
		}

		IEnumerator OnEnd_CameraPan( float duration, EventCallback moveEndCallback, float delay = 0f )
		{
			// The extra delay is waited only when there is a callback to run.
			yield return new WaitForSeconds( duration );
			if( moveEndCallback != null )
			{
				yield return new WaitForSeconds( delay );
				moveEndCallback();
			}
		}

		/// <summary>
		/// One drag velocity sample; UpdateInput increases aliveTime in seconds and removes the
		/// sample after 0.1 s.
		/// </summary>
		public class DeltaVelocity
		{
			public Vector2 velocity;
			public float aliveTime;

			public DeltaVelocity( Vector2 velocity )
			{
				this.velocity = velocity;
				aliveTime = 0f;
			}
		}
	}
}
