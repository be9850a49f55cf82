// Stand-in for NGUI's AnimationOrTween enums (NGUI 2.x): play direction and the enable/disable rules of ActiveAnimation.
namespace AnimationOrTween
{
	public enum Direction
	{
		Reverse = -1,
		Forward = 1,
	}

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay,
	}

	// Each value names the direction after which the animated object is switched off.
	public enum DisableCondition
	{
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
