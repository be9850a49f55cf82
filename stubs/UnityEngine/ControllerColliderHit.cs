// Stand-in for UnityEngine.ControllerColliderHit (Unity 4): handed to OnControllerColliderHit when a
// CharacterController.Move runs into a collider.
namespace UnityEngine
{
	public class ControllerColliderHit
	{
		Vector3 direction;

		internal ControllerColliderHit(Vector3 moveDirection) { direction = moveDirection; }

		public Vector3 moveDirection { get { return direction; } }
	}
}
