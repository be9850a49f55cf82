/*
 * Shows the player's diamond count in a label and hides its panel by reversing the show clip.
 * Awake sets the static instance and hides the panel at once.
 */
using UnityEngine;

public class NNDiamond : NNPanel 
{
	public static NNDiamond instance;
	public UILabel 	diamonds;
	public GameObject storeButton;

	public Animation anim;
	public AnimationClip show;

	int _amount = -1;

	//------------------------------------------------
	void Awake()
	{
		instance = this;
		HideNow();
	}

	//------------------------------------------------
	public override void Hide()
	{
		// The reverse clip plays only while the panel is active.
		if(anim.gameObject.activeSelf)
		{
			ActiveAnimation.Play(anim, show.name, AnimationOrTween.Direction.Reverse, 
			                 	AnimationOrTween.EnableCondition.DoNothing, 
			                 	AnimationOrTween.DisableCondition.DisableAfterReverse);
		}
	}

	//------------------------------------------------
	public override void HideNow()
	{
		anim.gameObject.SetActive(false);
	}
	
	//------------------------------------------------
	public override void Show()
	{
	}
	
	//------------------------------------------------
	public void SetResources(int amount)
	{
		// _amount starts at -1, so the first call with any count of zero or more writes the label,
		// and later calls with an unchanged value skip the write.
		if(amount != _amount)
		{
			_amount = amount;
			diamonds.text = _amount.ToString();
		}
	}
}
