// Stand-in for UnityEngine.Collision (Unity 4): handed to OnCollisionEnter/Stay/Exit, naming the other collider.
namespace UnityEngine
{
	public class Collision
	{
		Collider other;

		internal Collision(Collider other) { this.other = other; }

		public Collider collider { get { return other; } }
		public GameObject gameObject { get { return other == null ? null : other.gameObject; } }
	}
}
