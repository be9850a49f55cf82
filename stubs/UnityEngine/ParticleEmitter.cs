// Stand-in for UnityEngine.ParticleEmitter (Unity 4, legacy particles): data only. It holds its emit flag and
// energies; no particles are simulated, so its particle count is 0 unless particles were given to it.
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		public bool emit = true;
		public float minEnergy = 3f;
		internal int particles;

		public int particleCount { get { return particles; } }

		public void ClearParticles() { particles = 0; }
	}
}
