// Stand-in for UnityEngine.NavMeshPath (Unity 4): the corner points of an agent's path.
namespace UnityEngine
{
	public class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
	}
}
