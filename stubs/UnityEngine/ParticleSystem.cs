// Plain stand-in for Unity's engine: ParticleSystem, whose calls the game makes and nothing observes. Nothing
// is kept, simulated or drawn.
namespace UnityEngine
{
	public partial class ParticleSystem : Component
	{
		public void Play() { }

		public void Play(bool withChildren) { }

		public void Stop(bool withChildren) { }

		public void Clear() { }

		public void Emit(int count) { }

		public void Simulate(float t, bool withChildren, bool restart) { }
	}
}
