// Stand-in for UnityEngine.Animator (Unity 4, Mecanim): data only. It holds the parameters it is given (bools,
// pending triggers) and its speed; with no controller asset there is no state machine, so its current state
// stays the one it was given (none by default).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal string stateName;

		public bool IsName(string name) { return stateName != null && stateName == name; }
	}

	public class Animator : Behaviour
	{
		public float speed = 1f;
		internal Dictionary<string, bool> bools = new Dictionary<string, bool>();
		internal List<string> triggers = new List<string>();
		internal string currentState = "";

		public void SetBool(string name, bool value) { bools[name] = value; }

		public void SetTrigger(string name) { if (!triggers.Contains(name)) triggers.Add(name); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			AnimatorStateInfo info = new AnimatorStateInfo();
			info.stateName = currentState;
			return info;
		}
	}
}
