// Stand-in for UnityEngine.Behaviour (Unity 4): a component that can be enabled and disabled; a MonoBehaviour
// gets OnEnable/OnDisable when the flag changes while its GameObject is active.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		internal bool enabledFlag = true;

		public bool enabled
		{
			get { return enabledFlag; }
			set { Engine.SetEnabled(this, value); }
		}
	}
}
