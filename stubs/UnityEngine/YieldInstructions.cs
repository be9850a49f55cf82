// Stand-in for the engine's yield instructions (Unity 4): YieldInstruction, Coroutine, WaitForSeconds,
// WaitForEndOfFrame and AsyncOperation, which Engine's coroutine runner waits on.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal string methodName;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waitingFor;
		internal float resumeAt;
		internal int lastStepFrame = -1;
		internal bool done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal float progressValue;
		internal bool done;

		public bool isDone { get { return done; } }
		public float progress { get { return progressValue; } }
	}
}
