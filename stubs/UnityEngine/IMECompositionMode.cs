// Stand-in for UnityEngine.IMECompositionMode (Unity 4): the input-method composition setting of Input.
namespace UnityEngine
{
	public enum IMECompositionMode
	{
		Auto = 0,
		On = 1,
		Off = 2
	}
}
