// Stand-in for UnityEngine.KeyCode (Unity 4): the keys that the game's scripts name; the digit keys are
// consecutive because the scripts add to KeyCode.Alpha1.
namespace UnityEngine
{
	public enum KeyCode
	{
		Tab = 9,
		Return = 13,
		Pause = 19,
		Escape = 27,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97,
		C = 99,
		D = 100,
		S = 115,
		V = 118,
		W = 119,
		X = 120,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		F11 = 292,
		Print = 316,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308,
	}
}
