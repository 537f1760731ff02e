/*
 * Runs small tweens as coroutines started on a caller-supplied MonoBehaviour host, so a tween
 * lives only as long as that host keeps running coroutines. Transform and RotateTo feed
 * DoTransform, which sets a GameObject's position or euler angles along a point path each frame.
 * Fade feeds DoFade, which lerps a tk2dBaseSprite's colour through a list of colours. Both first
 * wait out an optional delay and then pass raw progress through Ease before interpolating. Each
 * stops quietly once its target is destroyed. Tweens share no state, so two running on one target
 * both write it every frame.
 */
using UnityEngine;
using System.Collections;

namespace Briteto
{
	/// <summary>
	/// Small tweens run on a host behaviour's coroutines: moving or turning an object along
	/// points, and fading a sprite through colours.
	/// </summary>
	public static class EffectManager
	{
		/// <summary>
		/// Called with the sprite's GameObject only after every play of a fade has finished.
		/// </summary>
		public delegate void EffectCallback( GameObject target );

		/// <summary>
		/// What every tween shares: how long it takes and how its progress is eased.
		/// </summary>
		public class EffectData
		{
			public enum TransitionType
			{
				Linear,
				Smooth,			// eases in and out
				SquareRoot,		// fast start, slow end
			}

			public TransitionType transitionType = TransitionType.Linear;
			/// <summary>
			/// For a Transform this is the seconds for the whole path; for a Fade it is the seconds
			/// per colour, so three colours played twice take six durations.
			/// </summary>
			public float duration;
		}

		public class TransformData : EffectData
		{
			public enum TransformType
			{
				Move,			// points are world positions
				Rotate,			// points are euler angles
			}

			public TransformType transformType = TransformType.Move;
			// The path, from the first point to the last, evenly timed per segment.
			public Vector3[] points;
		}

		public class FadeData : EffectData
		{
			// The sprite fades from its own colour through these in turn, duration seconds each.
			public Color[] colors;
			/// <summary>
			/// Values below 1 count as 1, and each play restarts from the colour the sprite had
			/// when the fade began.
			/// </summary>
			public int playCount = 1;
			/// <summary>
			/// Applies to both the delay and the fade steps, so the fade still advances while
			/// Time.timeScale is zero; Transform tweens always use scaled time.
			/// </summary>
			public bool useUnscaledTime;
			public EffectCallback fadeEndCallback;
		}

		/// <summary>
		/// The delay and every read of target happen inside the coroutine, so the target is first
		/// touched only after the delay has passed.
		/// </summary>
		public static void Transform( MonoBehaviour host, GameObject target, TransformData data, float delay )
		{
			host.StartCoroutine( DoTransform( target, data, delay ) );
		}

		/// <summary>
		/// The path runs from the current euler angles to eulerAngles and is interpolated per
		/// component, so going from 350 to 10 degrees turns back through 340 degrees rather than
		/// forward through 20.
		/// </summary>
		public static void RotateTo( MonoBehaviour host, GameObject target, Vector3 eulerAngles, float duration, TransformData.TransitionType transition )
		{
			TransformData data = new TransformData();
			data.transformType = TransformData.TransformType.Rotate;
			data.transitionType = transition;
			data.duration = duration;
			data.points = new Vector3[] { target.transform.eulerAngles, eulerAngles };

			Transform( host, target, data, 0f );
		}

		public static void Fade( MonoBehaviour host, tk2dBaseSprite sprite, FadeData data, float delay )
		{
			host.StartCoroutine( DoFade( sprite, data, delay ) );
		}

		/// <summary>
		/// Clamps t to 0..1 and maps it to eased progress; Smooth is the smoothstep curve, so t =
		/// 0.25 gives 0.15625, while SquareRoot gives 0.5 for the same t.
		/// </summary>
		static float Ease( EffectData.TransitionType type, float t )
		{
			t = Mathf.Clamp01( t );
			switch( type )
			{
				case EffectData.TransitionType.Smooth:
					return t * t * ( 3f - 2f * t );
				case EffectData.TransitionType.SquareRoot:
					return Mathf.Sqrt( t );
				default:
					return t;
			}
		}

		static IEnumerator DoTransform( GameObject target, TransformData data, float delay )
		{
			// WaitForSeconds runs on scaled time, so a paused game also holds the delay.
			if( delay > 0f )
			{
				yield return new WaitForSeconds( delay );
			}

			Vector3[] points = data.points;
			if( target == null || points == null || points.Length == 0 )
			{
				yield break;
			}

			float time = 0f;
			int segments = points.Length - 1;

			while( true )
			{
				if( target == null )
				{
					yield break;
				}

				// A duration of zero or less makes t equal 1 at once, so the last point is applied
				// on the first frame and the tween ends.
				float t = data.duration > 0f ? time / data.duration : 1f;
				// Defaults to the last point, so a single-point path, or a t that has reached 1,
				// lands exactly on the end.
				Vector3 value = points[ points.Length - 1 ];

				if( segments > 0 && t < 1f )
				{
					// With 3 points there are 2 segments, so eased progress 0.75 gives along =
					// 1.5, index 1, and a value halfway between points[1] and points[2]; the Min
					// keeps index + 1 inside the array if eased progress rounds up to 1.
					float along = Ease( data.transitionType, t ) * segments;
					int index = Mathf.Min( (int)along, segments - 1 );
					value = Vector3.Lerp( points[ index ], points[ index + 1 ], along - index );
				}

				switch( data.transformType )
				{
					case TransformData.TransformType.Move:
						target.transform.position = value;
						break;
					case TransformData.TransformType.Rotate:
						target.transform.eulerAngles = value;
						break;
				}

				// The final value has already been written by the switch above, which is why the
				// exit check comes after it.
				if( t >= 1f )
				{
					yield break;
				}

				// Time only grows after the write, so the first frame applies the start point at t
				// = 0.
				time += Time.deltaTime;
				yield return null;
			}
		}

		static IEnumerator DoFade( tk2dBaseSprite sprite, FadeData data, float delay )
		{
			float wait = delay;
			while( wait > 0f )
			{
				wait -= data.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
				yield return null;
			}

			if( sprite == null || data.colors == null || data.colors.Length == 0 )
			{
				yield break;
			}

			// The colour is read after the delay, so any change made during the delay becomes the
			// starting colour.
			Color start = sprite.color;
			int plays = Mathf.Max( data.playCount, 1 );

			for( int play = 0; play < plays; play++ )
			{
				Color from = start;
				for( int i = 0; i < data.colors.Length; i++ )
				{
					Color to = data.colors[ i ];
					float time = 0f;
					// With a duration of zero or less this loop never runs, so each colour is
					// applied in a single frame and the division is never reached.
					while( time < data.duration )
					{
						if( sprite == null )
						{
							yield break;
						}

						sprite.color = Color.Lerp( from, to, Ease( data.transitionType, time / data.duration ) );
						time += data.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
						yield return null;
					}

					if( sprite == null )
					{
						yield break;
					}

					// The last lerp step stops short of 1, so the exact target colour is set here,
					// and it becomes the start of the next colour.
					sprite.color = to;
					from = to;
				}
			}

			// This is reached only when every play completes; a sprite destroyed mid-fade exits
			// earlier and never triggers the callback.
			if( data.fadeEndCallback != null )
			{
				data.fadeEndCallback( sprite.gameObject );
			}
		}
	}
}
