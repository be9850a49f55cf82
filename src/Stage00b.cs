/*
 * Runs the tutorial hints for this level by reacting to game events and flipping one-shot flags,
 * and skips most hints when the level has been completed before. Planting six strawberry fields
 * speeds up their harvest. The laser-purchase hint is a small state machine: CheckBuyTutorial
 * highlights either the shuttle or the shop, Update swaps between those two highlights as the shop
 * shortcut slides in and out, and OnGUI turns the shop highlight into a tab bubble that is drawn
 * each frame until OnPurchase clears both flags.
 */
using UnityEngine;
public class Stage00b : GameEventListener
{
	public WaveGenerator waveGenerator;
	
	/// <summary>
	/// Set in Start from the level-completed record; while true, the chest, buy, turret,
	/// chest-open, strawberry and fruit hints are all skipped.
	/// </summary>
	private bool completedBefore;
	public TurretBase emptyMount;
	string clickVerb = "Click it";

	private bool levelStarted;
	public Plant strawberryField;

	public ResearchItem chest;
	public Field firstField;
	
	/// <summary>
	/// Holds each field that received strawberries, in planting order. A field planted twice is
	/// counted twice.
	/// </summary>
	private System.Collections.Generic.List<Field> plantedFields = new System.Collections.Generic.List<Field>();

	bool infoShuttleAlreadyPressed;
	bool infoFieldAlreadyPressed;
	bool accelerate;
	/// <summary>
	/// Once true, CheckBuyTutorial does nothing. OnPurchase also sets it, so any purchase before
	/// the hint fires stops the hint for good.
	/// </summary>
	bool buyLaserTutorial;
	/// <summary>
	/// True while the shuttle, rather than the shop shortcut, carries the highlight; Update uses it
	/// so each switch happens once and not on every frame.
	/// </summary>
	bool returnToShuttle;

	bool researchHintShown;
	bool needMoreTurrets;
	public float delayBeforeChestCheck = 10f;
	bool chestDone;
	public Transform chestWasHere;

	public float delayBeforeStrawberryMessage = 15f;
	bool harvestedStrawberries;
	bool fruitSpawnShown;

	bool highlightShop;
	bool highlightTab;
	/// <summary>
	/// Time origin for the bounce and expand curves that OnGUI evaluates.
	/// </summary>
	float shopHighlightStart;

	void Start()
	{
		useGUILayout = false;
		
		if (XInput.inputType == XInput.InputType.TOUCH)
			clickVerb = "tap it";
		
		if (LevelManager.IsLevelCompleted(UnityEngine.Application.loadedLevelName))
			completedBefore = true;

		// With no research resource yet, the resource display stays hidden.
		if (ResearchResourceManager.instance.resource < 1)
		{
			GameGUIManager.instance.hideResources = true;
		}
	}
	
	public override void OnLevelStartScriptFinished()
	{
		base.OnLevelStartScriptFinished();
		levelStarted = true;
	}

    void Update()
    {
		if (highlightShop)
		{
			// An offset below 1 counts as the shortcut being shown, so the shuttle highlight is
			// dropped and the shop highlight restarted. Once the offset reaches 1 again, the
			// shuttle is highlighted again.
			if (Shop.instance.shopShortcutShowOffset < 1.0f)
			{
				if (returnToShuttle)
				{
					returnToShuttle = false;
					GameGUIManager.instance.Highlight(null);	// un-highlight shuttle
					ShowShopHighlight();
				}
			}
			else
			{
				if (!returnToShuttle)
				{
					GameGUIManager.instance.Highlight(Shuttle.instance.transform);
					returnToShuttle = true;
				}
			}
		}
    }

	public override void OnPlant(Field field, Plant plant)
	{
		// On the sixth strawberry planting, accelerate is set and every recorded field is
		// accelerated. Later plantings are ignored.
		if (!accelerate && plant.plantName == "strawberries")
		{
			plantedFields.Add(field);
			if (plantedFields.Count == 6)
			{
				accelerate = true;

				for (int f = 0; f < plantedFields.Count; f++)
				{
					// The Unity null check skips fields destroyed since they were recorded; fields
					// whose plant is not a PlantSeedMaker are also skipped.
					if (plantedFields[f])
					{
						PlantSeedMaker psm = plantedFields[f].plant as PlantSeedMaker;
						if (psm)
						{
							psm.AccelerateHarvest();
						}
					}
				}
			}
		}
	}

	public override void OnGoldChange()
	{
		CheckBuyTutorial();

		// Every gold change at or above 100 starts its own delayed CheckChest, so several can run
		// at once; the researchHintShown flag makes only the first one count.
		if (Level.instance.gold >= 100)
		{
			StartCoroutine(CheckChest());
		}
	}

	System.Collections.IEnumerator CheckChest()
	{
		yield return new WaitForSeconds(delayBeforeChestCheck);

		// Checked after the delay, because by then the chest may be researched or under research.
		if (!researchHintShown && !completedBefore)
		{
			if (chest)
			{
				if (!chest.researchDone && !chest.researching)
				{
					researchHintShown = true;
				}
			}
		}
	}

	void CheckBuyTutorial()
	{
		if (!buyLaserTutorial && !completedBefore)
		{
			if (Level.instance.gold >= 100 && ResearchResourceManager.instance.IsResearched("laser mk1"))
			{
				buyLaserTutorial = true;

				// If Shop.instance.lastShop is not set, the shuttle is highlighted first and
				// Update later moves the highlight to the shop. Otherwise the shop highlight
				// starts straight away.
				if (!Shop.instance.lastShop)
				{
					GameGUIManager.instance.Highlight(Shuttle.instance.transform);
					returnToShuttle = true;
					highlightShop = true;
				}
				else
				{
					ShowShopHighlight();
				}
			}
		}
	}

	public override void OnWaveStarted(int current, int total)
	{
		// From wave 3 onward, the first wave that finds at least one turret ends this check. With
		// exactly one turret, the keep-placing hint is opened at the empty mount. With zero
		// turrets, the check runs again next wave.
		if (current > 2 && !needMoreTurrets && !completedBefore)
		{
			TurretAI[] turrets = GameObject.FindObjectsOfType(typeof(TurretAI)) as TurretAI[];

			if (turrets.Length > 0)
			{
				needMoreTurrets = true;
				if (turrets.Length < 2)
					GameGUIManager.instance.PressInfoButton(GameGUIManager.instance.AddInfoButton(emptyMount.transform,
				                                                                               Localization.instance.Get("info 00b keep placing"), 5));
			}
		}
	}

	public override void OnChestOpen(Item chest)
	{
		if (!completedBefore)
		{
			if (!chestDone)
			{
				chestDone = true;
				StartCoroutine(ShowChestInfoAfter());
			}
		}
	}

	System.Collections.IEnumerator ShowChestInfoAfter()
	{
		// Waits until time scale is back to at least 1, then three more seconds, before trying the
		// buy hint again.
		while (Time.timeScale < 1.0f)
			yield return null;

		yield return new WaitForSeconds(3f);

		CheckBuyTutorial();
	}

	public override void OnShuttleCollect(Item collected, Transform collector)
	{
		base.OnShuttleCollect(collected, collector);
		
		if (!completedBefore)
		{
			if (collected.baseName == "Strawberry GFX")
			{
				harvestedStrawberries = true;
			}
		}
	}

	public override void OnSpawnFruit(Item item)
	{
		if (!harvestedStrawberries)
		{
			if (!fruitSpawnShown)
			{
				if (!completedBefore)
				{
					StartCoroutine(ShowFruitInfo(item));
				}
			}
		}
	}

	System.Collections.IEnumerator ShowFruitInfo(Item item)
	{
		// After the delay every condition is tested again, since the fruit may be gone or
		// inactive, or strawberries may have been harvested in the meantime.
		yield return new WaitForSeconds(delayBeforeStrawberryMessage);

		if (item)
		{
			if (item.gameObject.activeInHierarchy)
			{
				if (!fruitSpawnShown)
				{
					if (!harvestedStrawberries)
					{
						GameGUIManager.instance.AddInfoButton(item.transform, Localization.instance.Get("info 00b almost natural"));
						
						fruitSpawnShown = true;
					}
				}
			}
		}
	}

	public void ShowShopHighlight()
	{
		highlightShop = true;
		shopHighlightStart = NetworkManager.time;
	}

	void ShowTabHighlight()
	{
		highlightTab = true;
	}

	public void OnGUI()
	{
		// Nothing is drawn while any of the GUI hide flags is set.
		if (GameGUIManager.instance.hideGUI || GameGUIManager.instance.hideIncidentalGUI || GameGUIManager.instance.HideObjectGUI())
			return;

		if (highlightShop)
		{
			if (Shop.instance.lastShop)
			{
				if (!GameGUIManager.instance.hideGUI && !GameGUIManager.instance.hideIncidentalGUI)
				{
					Matrix4x4 oldMatrix = GUI.matrix;

					Rect r = Shop.instance.ShopShortcutRect();
					
					// Moves the anchor up by three quarters of the shortcut height, and by one
					// more height when a category is selected. For example, a height of 40 gives y
					// − 30, or y − 70 with a category.
					r.y -= 3 * r.height / 4;

					if (Shop.instance.selectedCategory != null)
					{
						r.y -= r.height;
					}
					
					GUI.skin = ObjectManager.instance.skin;

					r.y -= GameGUIManager.instance.bounceForAttention.Evaluate(NetworkManager.time - shopHighlightStart) * r.height;

					float scale = GameGUIManager.instance.infoButtonExpandCurve.Evaluate(NetworkManager.time - shopHighlightStart);
					
					GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), r.center);
					// The shop highlight lasts for a single OnGUI pass, then hands over to the tab
					// bubble. GUI.matrix is restored afterwards so the scaling does not carry over
					// to later drawing.
					highlightShop = false;
		
					ShowTabHighlight();

					GUI.matrix = oldMatrix;
				}
			}
		}
		
		// Drawn on every GUI pass until OnPurchase clears the flag. The text depends on the input
		// type and on whether a shop category is selected.
		if (highlightTab)
		{
			GUI.depth = 0;
			
			Rect r = Shop.instance.ShopShortcutRect();
			
			string info = XInput.inputType == XInput.InputType.GAMEPAD ? Localization.instance.Get("info 00b shop buy gamepad") : Localization.instance.Get("info 00b shop buy");
			if (Shop.instance.selectedCategory == null)
			{
				info = XInput.inputType == XInput.InputType.GAMEPAD ? Localization.instance.Get("info 00b teleport shopping network gamepad") : Localization.instance.Get("info 00b teleport shopping network");
			}
			else
			{
				// move up shop shortcut
				r.y -= r.height;
				info = XInput.inputType == XInput.InputType.GAMEPAD ? Localization.instance.Get("info 00b shop buy gamepad") : Localization.instance.Get("info 00b shop buy");
			}
			
			Rect infoRect = XGUI.GScale(GameGUIManager.instance.zoomInfoBox);
			// Centres the bubble over the shortcut and puts its bottom above the shortcut's
			// middle, leaving room for the scaled tail. The position is clamped only at the left
			// edge.
			infoRect.x = r.x + r.width / 2 - infoRect.width / 2;
			infoRect.y = r.y + r.height / 2 - infoRect.height - GameGUIManager.instance.zoomInfoTailRect.height * XGUI.gscale;
			
			if (infoRect.x < 0)
				infoRect.x = 0;
			
			GUI.skin = ObjectManager.instance.skin;
			
			GUIStyle infoStyle = GUI.skin.GetStyle("zoom info text");
			
			GUI.Label(infoRect, info, infoStyle);
			
			// Inner height of the bubble, adjusted by the style's bottom and top borders and 4
			// pixels, so the tail sits against the drawn box.
			float infoHeight = infoRect.height - infoStyle.border.bottom + infoStyle.border.top - 4;

			Rect tailRect = XGUI.GScale(GameGUIManager.instance.zoomInfoTailRect);
			tailRect.x = r.x + r.width / 2 - tailRect.width / 2 + GameGUIManager.instance.zoomInfoTailRect.x;
			tailRect.y = infoRect.y + infoHeight + GameGUIManager.instance.zoomInfoTailRect.y;
			GUI.DrawTexture(tailRect, GameGUIManager.instance.zoomInfoBoxTail);
		}	
	}

	public override void OnPurchase(Shop.Purchaseable p)
    {
		// Any purchase ends the laser tutorial: both highlights are cleared and the shuttle
		// highlight is removed.
		highlightTab = false;
		highlightShop = false;
		GameGUIManager.instance.Highlight(null);
    
		buyLaserTutorial = true;
	}
}
