/*
 * Drives the customize screen: it shows and hides the panel with an animation, receives color,
 * decal and droid choices from the child panels, and passes them on through events that a caller
 * subscribes to and clears with ClearCallbacks. The color and decal panels reach it through the
 * static instance set in Awake. For gamepad play it decides which of those two panels has focus,
 * and each frame it points the NGUI selection at that panel's centered button. The back action and
 * a gamepad click both end in okAction.
 */
using UnityEngine;
using System.Collections.Generic;

public class NNCustomize : NNPanel
{
	//------------------------------------------------
	[System.Serializable]
	public class CustomizeLoadout
	{
		public ClothingAttachment.Type 	clothingType;
		public UITexture				icon;

		//------------------------------------------------
		public void SelectClothing(Clothing c)
		{
			// A null item hides the slot's icon instead of showing an empty texture.
			if(c == null)
			{
				icon.enabled = false;
			}
			else
			{
				icon.enabled = true;
				icon.mainTexture = c.icon;
			}
		}
	}
	
	//------------------------------------------------
	[System.Serializable]
	public class UpgradeButton
	{
		public string 		name;
		public UILabel		percentageLabel;
		public UILabel		costLabel;
		public UIImageButton button;
	}

	//------------------------------------------------------------------------------------
	public GameObject 		childToHide;
	public Animation 		anim;

	/// <summary>
	/// Assigned in Awake, so it refers to the most recently woken instance.
	/// </summary>
	public static NNCustomize instance;

	public bool test;
	bool _test;

	public NNDecalPanel decalPanel;
	public NNColorPanel colorPanel;
	public NNChoseDroid droidPanel;

	public List<NNClothingPanel> clothingPanels;
	
	internal bool panelsInitialized = false;

	public delegate void ChooseCallback(string str);
	public delegate void ClickCallback();

	public event ChooseCallback chooseColorAction;
	public event ChooseCallback chooseDecalAction;
	public event ChooseCallback chooseDroidAction;
	public event ClickCallback okAction;

	public event ChooseCallback 	upgradeAction;
	public event ClickCallback 		resetUpgradeAction;

	public List<CustomizeLoadout> 	loadoutIcons;
	public List<UpgradeButton> 		upgradeButtons;

	public UILabel	pointsLabel;
	public UISprite pointsSprite;

	//------------------------------------------------------------------------------------
	public override void Show()
	{
		NGUITools.SetActive(gameObject, true);
		// Stops any coroutines still running on this component before the opening animation plays
		// again.
		StopAllCoroutines();
		childToHide.gameObject.SetActive(true);
		ActiveAnimation.Play(
				anim, 
				anim.clip.name, AnimationOrTween.Direction.Forward, 
				AnimationOrTween.EnableCondition.EnableThenPlay, 
				AnimationOrTween.DisableCondition.DoNotDisable);

		// Replaces the back handlers left by the previous screen, so the back action is routed to
		// GoBack.
		NNBack.instance.ClearCallbacks();
		NNBack.instance.backAction += GoBack;
	}
	
	//------------------------------------------------------------------------------------
	public override void Hide()
	{
		// Plays the same clip in reverse and disables the object when it ends, whereas HideNow
		// switches childToHide off at once.
		ActiveAnimation.Play(
				anim, 
				anim.clip.name, AnimationOrTween.Direction.Reverse, 
				AnimationOrTween.EnableCondition.DoNothing, 
				AnimationOrTween.DisableCondition.DisableAfterReverse);
	}

	//------------------------------------------------------------------------------------
	public override void HideNow()
	{
		childToHide.SetActive(false);
	}

	//------------------------------------------------------------------------------------
	void Awake()
	{
		instance = this;
		// The screen starts hidden until Show is called.
		HideNow();
	}

	//------------------------------------------------------------------------------------
	void LateUpdate()
	{
		// This applies only under gamepad input while the color panel is visible. It keeps NGUI's
		// selected object on the centered button. If both flags were set, the decal check runs
		// second and wins.
		if(XInput.inputType == XInput.InputType.GAMEPAD && colorPanel.gameObject.activeInHierarchy)
		{
			if(colorPanel.gamepadActive && colorPanel.centered != null)
			{
				UICamera.selectedObject = colorPanel.centered.draggableButton.gameObject;
			}
			
			if(decalPanel.gamepadActive && decalPanel.centered != null)
			{
				UICamera.selectedObject = decalPanel.centered.draggableButton.gameObject;
			}
		}
	}

	//------------------------------------------------------------------------------------
	public void PanelsInitialized()
	{
		// Call this only after the panels have their swatches and decals, because each
		// SetupGamepad reads the first entry; the color panel starts with focus.
		panelsInitialized = true;
	
		colorPanel.SetupGamepad();
		decalPanel.SetupGamepad();
		
		colorPanel.gamepadActive = true;
		decalPanel.gamepadActive = false;
	}

	//------------------------------------------------------------------------------------
	public void GamepadSelectColor()
	{
		colorPanel.gamepadActive = true;
		decalPanel.gamepadActive = false;
	}
	
	//------------------------------------------------------------------------------------
	public void GamepadSelectDecal()
	{
		decalPanel.gamepadActive = true;
		colorPanel.gamepadActive = false;
	}

	//------------------------------------------------------------------------------------
	public void SetClothingSelected(List<Clothing> clothing)
	{
		// All icons are cleared first, so any slot with no item in the list ends up hidden.
		for(int i=0; i<loadoutIcons.Count; i++)
		{
			loadoutIcons[i].SelectClothing(null);
		}
		for(int i=0; i<clothing.Count; i++)
		{
			Clothing c = clothing[i];
			// Each item's type must match a loadout entry; when two items share a type, the later
			// one is shown.
			loadoutIcons.Find(a => a.clothingType == c.clothingType).SelectClothing(c);
		}
	}

	//------------------------------------------------------------------------------------
	public void ChooseColor(string name)
	{
		// An unknown name only logs, and both the decal tint and chooseColorAction are skipped.
		// Otherwise every decal button is tinted with the swatch color before listeners receive
		// the name.
		NNColorPanel.ColorSwatch c = colorPanel.GetColor(name);
		if(c != null)
		{
			decalPanel.SetColor(c.color);
			if(chooseColorAction != null) chooseColorAction(name);
		}else{
			Debug.Log("NULL COLOR: " + name);
		}
	}
	
	//------------------------------------------------------------------------------------
	public void ChooseDecal(string name)
	{
		if(chooseDecalAction != null) chooseDecalAction(name);
	}

	//------------------------------------------------------------------------------------
	public void ChooseDroid(string name)
	{
		if(chooseDroidAction != null) chooseDroidAction(name);
	}
	
	//------------------------------------------------------------------------------------
	public void SetCurrentColor(string name)
	{
		// Listeners are notified first, and then the color panel centers on the swatch.
		ChooseColor(name);
		colorPanel.SetCurrentColor(name);
	}
	
	//------------------------------------------------------------------------------------
	public void SetCurrentDecal(string name)
	{
		ChooseDecal(name);
		decalPanel.SetCurrentDecal(name);
	}

	//------------------------------------------------------------------------------------
	public void SetCurrentDroid(string name)
	{
		ChooseDroid(name);
		droidPanel.SetCurrentDroid(name);
	}
	
	//------------------------------------------------------------------------------------
	public void ClearCallbacks()
	{
		// Setting each event to null drops all of its subscribers at once.
		upgradeAction 			= null;
		resetUpgradeAction 		= null;
		okAction 				= null;
		chooseDecalAction 		= null;
		chooseColorAction 		= null;
		chooseDroidAction		= null;
	}
	
	//------------------------------------------------------------------------------------
	public void GoBack()
	{
		// Reached from the back action set in Show and from a gamepad click on either swatch
		// panel.
		if(okAction != null) okAction();
	}
	
	
	//------------------------------------------------------------------------------------
	UpgradeButton GetUpgradeButton(string name)
	{
		return upgradeButtons.Find(a => a.name == name);
	}
	
	//------------------------------------------------------------------------------------
	public void SetUpgradeLevel(string name, int level, int currentPercentage, int cost, int nextPercentage)
	{
	}
	
	//------------------------------------------------------------------------------------
	public void SetPoints(int amount)
	{
	}
	
	//------------------------------------------------------------------------------------
	public void OnClickUpgrade(string type)
	{
		if(upgradeAction != null) upgradeAction(type);
	}
	
	//------------------------------------------------------------------------------------
	public void OnClickResetUpgrades()
	{
		if(resetUpgradeAction != null) resetUpgradeAction();
		// Listeners are notified first, and then each upgrade button is passed to
		// NNToolz.ReactivateButton.
		upgradeButtons.ForEach(b => NNToolz.ReactivateButton(b.button));
	}
}
