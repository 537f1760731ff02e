// Plain stand-in for Unity's engine: the hook by which the engine's activation tells the non-script components
// (Animator, AudioSource, ParticleSystem ...) that their object or they themselves were switched on or off.
namespace UnityEngine
{
	public partial class Component
	{
		internal virtual void OnEngineActive(bool active) { }
	}
}
