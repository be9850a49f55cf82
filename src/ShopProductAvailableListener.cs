/*
 * Watches game events for gold or research resource crossing the price of shop items and turret
 * upgrades, queues a popup for each newly affordable one, and draws the popups in OnGUI, one
 * product popup and one research popup at a time. ComputePurchaseable and ComputeResearchable
 * cache the candidate lists. Delayed CheckNewProducts and CheckNewResearch compare the new amount
 * with lastGold or lastResource and append to pendingHighlights or pendingResearchHighlights.
 * OnGUI takes the head of each queue, animates it with the two curves and drops it when its time
 * runs out. Update and OnGUI also run a two-step upgrade tutorial, whose completion is saved on an
 * offline level win.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

public class ShopProductAvailableListener : GameEventListener {
	/// <summary>
	/// One queued popup. cost is the number drawn on screen, while goldCost keeps the raw gold
	/// price so the queue can be pruned when gold falls below it. Research popups leave goldCost at
	/// zero.
	/// </summary>
	public class PurchaseHighlight {
		public string name;
		public Texture icon;
		public int cost;
		public int goldCost;
		public string shortcut;
	}
	
	/// <summary>
	/// Both curves are sampled with the seconds since a popup started. The time of each curve's
	/// last key sets how long a popup lasts (see Start).
	/// </summary>
	public AnimationCurve productHighlightAlphaCurve;
	public AnimationCurve productHighlightYCurve;
	public Rect productHighlightRect;
	public Rect productHighlightIconRect;
	public Rect productHighlightNameRect;
	public Rect productHighlightCostRect;
	public Rect productHighlightShortcutRect;

	public Rect researchHighlightRect;
	public Rect researchHighlightIconRect;
	public Rect researchHighlightNameRect;
	public Rect researchHighlightCostRect;
	public Rect researchHighlightShortcutRect;

	/// <summary>
	/// Until a first baseline is recorded, -1000 makes every positive price up to the current
	/// amount count as newly crossed. For example, with gold at 300, every product costing 1 to 300
	/// would be queued.
	/// </summary>
	int lastGold = -1000;
	int lastResource = -1000;
	
	/// <summary>
	/// Researched shop items sorted by ascending gold cost. ComputePurchaseable rebuilds it and
	/// CheckNewProducts scans it.
	/// </summary>
	List<Shop.Purchaseable> products = new List<Shop.Purchaseable>();
	/// <summary>
	/// Researched consumables with a diamond price. ComputeResearchable keeps the previous list to
	/// spot newly added entries.
	/// </summary>
	List<Shop.Purchaseable> consumable = new List<Shop.Purchaseable>();

	List<PurchaseHighlight> pendingHighlights = new List<PurchaseHighlight>();
	List<PurchaseHighlight> pendingResearchHighlights = new List<PurchaseHighlight>();

	/// <summary>
	/// True once the tutorial has been seen or the player has upgraded. It is forced true when
	/// networked, so the tutorial never starts there.
	/// </summary>
	bool upgradeTutorialDone;

	public Texture2D upgradeTutorialDiagram;

	float productShowDuration;
	float productSlideInDuration;

	/// <summary>
	/// Until the level start script finishes, events only record the current amounts, so amounts
	/// gained during setup produce no popups.
	/// </summary>
	internal bool levelStarted;

	/// <summary>
	/// Reads the last key of each curve, so each curve needs at least one key. Only the product
	/// list is built here, and the consumable list stays empty until a blueprint is collected or
	/// research completes.
	/// </summary>
	void Start()
	{
		productShowDuration = productHighlightAlphaCurve.keys[productHighlightAlphaCurve.length-1].time;
		productSlideInDuration = productHighlightYCurve.keys[productHighlightYCurve.length-1].time;
		ComputePurchaseable();
		upgradeTutorialDone = XPlayerPrefs.HasKey("globalEvent-upgradeTutorial");
		if(NetworkManager.connected)
		{
			upgradeTutorialDone = true;
		}
	}

	public override void OnLevelStartScriptFinished()
	{
		levelStarted = true;
	}

	/// <summary>
	/// After the level starts, a changed gold amount restarts the delayed check. Otherwise the
	/// amount is only stored as the baseline.
	/// </summary>
	public override void OnGoldChange (){
		if(levelStarted && Level.instance.gold != lastGold)
		{
			StopCoroutine("CheckNewProducts");
			StartCoroutine(CheckNewProducts());
		}
		else
		{
			lastGold = Level.instance.gold;
		}
	}
	/// <summary>
	/// Same pattern as OnGoldChange, applied to the research resource.
	/// </summary>
	public override void OnPlayerChange (Player player)
	{
		if(levelStarted && ResearchResourceManager.instance.resource != lastResource)
		{
			StopCoroutine("CheckNewResearch");
			StartCoroutine(CheckNewResearch());
		}
		else
		{
			lastResource = ResearchResourceManager.instance.resource;
		}
	}

	/// <summary>
	/// Compares the gold half a second later with lastGold, and only then stores the new baseline
	/// so the next check starts from here.
	/// </summary>
	public IEnumerator CheckNewProducts()
	{
		// hack to let any turret pickups get in before we compute the new gold amount
		yield return new WaitForSeconds(0.5f);
		CheckNewProducts(Level.instance.gold, lastGold);
		
		lastGold = Level.instance.gold;
	}
	public IEnumerator CheckNewResearch()
	{
		// hack to let any turret pickups get in before we compute the new resource amount
		yield return new WaitForSeconds(0.5f);
		CheckNewResearch(ResearchResourceManager.instance.resource, lastResource);

		lastResource = ResearchResourceManager.instance.resource;
	}

	/// <summary>
	/// A blueprint may unlock items, so both lists are rebuilt half a second later. Invoke calls
	/// methods by name, so renaming them breaks these calls.
	/// </summary>
	public override void OnShuttleCollect(Item item, Transform transform)
	{
		if(levelStarted && item.baseName=="research blueprint")
		{
			Invoke("ComputePurchaseable",0.5f);
			Invoke("ComputeResearchable",0.5f);
		}
	}

	public override void OnResearched(Research r)
	{
		if(levelStarted)
		{
			Invoke("CheckUpgrades", 0.5f);
		}
		if(levelStarted)
		{
			Invoke("ComputePurchaseable", 0.5f);
		}
		if(levelStarted)
		{
			Invoke("ComputeResearchable", 0.5f);
		}

	}

	// can't compare research resource earned before research was done so we just always check this
	public override void OnPickup (Player p, TurretAI turret)
	{
		if(levelStarted)
		{
			Invoke("CheckUpgrades", 0.5f);
		}
	}

	/// <summary>
	/// Passing 0 as the old amount queues any researched upgrade the current gold covers, even one
	/// that was affordable earlier, as the note on OnPickup explains.
	/// </summary>
	void CheckUpgrades()
	{
		CheckUpgradeHighlight(Level.instance.gold, 0);
	}
	public override void OnPurchase(Shop.Purchaseable p)
	{
		if(levelStarted)
		{
			Invoke("ComputePurchaseable", 0.5f);
		}	
	}

	/// <summary>
	/// Keeps researched items that are either OTHER-type upgrades not reported as unavailable, or
	/// not locked out. Without a Shop the list is empty. Sorting by GetCost makes several newly
	/// affordable items queue in price order.
	/// </summary>
	void ComputePurchaseable()
	{
		products = new List<Shop.Purchaseable>();
		if(Shop.instance)
		{
			for(var i = 0 ; i< Shop.instance.categories.Count ; i++)
			{
				Shop.ProductCategory cat = Shop.instance.categories[i];
				for(int j = 0 ; j < cat.products.Length ; j++)
				{
					Shop.Purchaseable p = cat.products[j];
					if(Shop.instance.IsResearched(p))
					{
						if((p.purchaseType == Shop.PurchaseType.OTHER && !Shop.instance.IsUnavailableUpgrade(p)) || !Shop.instance.IsLockedOut(p))
						{
							products.Add(p);
						}
					}
				}
			}
		}

		products.Sort((a,b)=> a.GetCost().CompareTo(b.GetCost()));
	}

	/// <summary>
	/// Rebuilds the diamond-priced consumable list. Any entry missing from the previous list that
	/// the current resource already covers is queued at once, because CheckNewResearch only catches
	/// prices crossed by a change in resource. For example, with 5 in hand, a new consumable at 3
	/// is queued here, while one at 8 waits until the resource reaches 8.
	/// </summary>
	void ComputeResearchable()
	{
		List<Shop.Purchaseable> oldConsumable = consumable;
		consumable = new List<Shop.Purchaseable>();
		if(Shop.instance)
		{
			for(var i = 0 ; i< Shop.instance.categories.Count ; i++)
			{
				Shop.ProductCategory cat = Shop.instance.categories[i];
				if(cat.categoryType == Shop.PurchaseType.CONSUMABLE)
				{
					for(int j = 0 ; j < cat.products.Length ; j++)
					{
						Shop.Purchaseable p = cat.products[j];
						if(p.diamonds>0 && Shop.instance.IsResearched(p))
						{
							consumable.Add(p);
							if(!oldConsumable.Contains(p) && p.diamonds <= ResearchResourceManager.instance.resource)
							{
								PurchaseHighlight ph = new PurchaseHighlight();
								ph.name = "IN SHOP";
								ph.cost = p.diamonds;
								ph.shortcut = p.shortcut;
								ph.icon = p.icon;
								pendingResearchHighlights.Add(ph);
							}
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// First drops queued popups whose goldCost now exceeds gold, stepping i back after each
	/// removal so the shifted next entry is not skipped. It then queues each product priced above
	/// oldGold and at most gold. For example, with oldGold 180 and gold 260, items at 200 and 260
	/// are queued, but not 150 or 300. The shown cost is the price divided by 20 in integer
	/// division, so 260 becomes 13.
	/// </summary>
	void CheckNewProducts(int gold, int oldGold)
	{
		for(int i = 0 ; i < pendingHighlights.Count ; i++)
		{
			if(pendingHighlights[i].goldCost > gold)
			{
				pendingHighlights.Remove(pendingHighlights[i]);
				i--;
			}
		}
		for(int i = 0 ;i < products.Count; i++)
		{
			int cost = products[i].GetCost();
			if(cost > 0 && cost > oldGold && cost <= gold)
			{
				PurchaseHighlight ph = new PurchaseHighlight();
				ph.name = "IN SHOP";
				if(XInput.inputType == XInput.InputType.MOUSE)
				{
					ph.shortcut = Shop.instance.GetShortcut(products[i]);
				}
				ph.cost = cost/20;
				ph.goldCost = cost;
				ph.icon = products[i].icon;
				pendingHighlights.Add(ph);
			}
		}

		// Upgrades use the same interval, so an upgrade becoming affordable gets its own UPGRADE
		// popup.
		CheckUpgradeHighlight(gold, oldGold);
	}
	/// <summary>
	/// Pruning compares cost with the resource directly, because diamond prices are shown unscaled.
	/// </summary>
	void CheckNewResearch(int resource, int oldResource)
	{
		for(int i = 0 ; i < pendingResearchHighlights.Count ; i++)
		{
			if(pendingResearchHighlights[i].cost > resource)
			{
				pendingResearchHighlights.Remove(pendingResearchHighlights[i]);
				i--;
			}
		}
		for(int i = 0 ;i < consumable.Count; i++)
		{
			int cost = consumable[i].diamonds;
			if(cost > 0 && cost > oldResource && cost <= resource)
			{
				PurchaseHighlight ph = new PurchaseHighlight();
				ph.name = "IN SHOP";
				ph.cost = cost;
				ph.shortcut = consumable[i].shortcut;
				ph.icon = consumable[i].icon;
				pendingResearchHighlights.Add(ph);
			}
		}
	}
	
	/// <summary>
	/// Only the upgrade of the turret in Player.me.currentTurret is checked, and its research must
	/// be done. When no tutorial is showing and it is not done, the first such popup also starts
	/// the tutorial.
	/// </summary>
	void CheckUpgradeHighlight(int gold, int oldGold)
	{
		if(Player.me.currentTurret)
		{
			TurretAI upgrade = Player.me.currentTurret.upgrade;
			if(upgrade && upgrade.cost > oldGold && upgrade.cost <= gold && ResearchResourceManager.instance.IsResearched(upgrade.researchName))
			{
				PurchaseHighlight ph = new PurchaseHighlight();
				ph.name = "UPGRADE";
				ph.cost = upgrade.cost/20;
				ph.goldCost = upgrade.cost;
				ph.icon = upgrade.icon;
				ph.shortcut = "1";
				pendingHighlights.Add(ph);
				
				if(!upgradeTutorialShowing && !upgradeTutorialDone)
				{
					ShowUpgradeTutorial();
				}
			}
		}
	}

	/// <summary>
	/// Completion is saved only for offline wins. Start reloads the flag from this key, so a
	/// tutorial finished in a lost level shows again next level.
	/// </summary>
	public override void OnLevelWin ()
	{
		if(!NetworkManager.connected && upgradeTutorialDone)
		{
			XPlayerPrefs.SetInt("globalEvent-upgradeTutorial",1);
		}		
	}
	
	/// <summary>
	/// Start times of the current popups, in NetworkManager.time seconds.
	/// </summary>
	float lastShowStart;
	PurchaseHighlight showing;

	float lastShowResearchStart;
	PurchaseHighlight showingResearch;
	/// <summary>
	/// True during the tutorial's second step, when the info bubble is open.
	/// </summary>
	bool highlightUpgrade;
	bool upgradeTutorialShowing;
	float upgradeHighlightStart;

	string upgradeInfoMessage1 = "To upgrade your turret, first open the turret menu.";
	string upgradeInfoMessage2 = "Now click the green upgrade button to upgrade the turret on your back.";
	/// <summary>
	/// The offset subtracted from y is curve value times -50 times gscale, so a positive curve
	/// value moves the box down in GUI coordinates.
	/// </summary>
	float yChange = -50;
	/// <summary>
	/// Starts step one. The start time drives the bounce and expand curves of the info button.
	/// </summary>
	void ShowUpgradeTutorial()
	{
		upgradeTutorialShowing = true;
		upgradeHighlightStart = NetworkManager.time;
	}
	/// <summary>
	/// The tutorial is cancelled and left not done when no turret is carried, the turret cannot
	/// upgrade, or the upgrade costs more than the current gold. It ends as done once the turret
	/// starts upgrading. Outside the tutorial, any upgrade the player starts also marks it done.
	/// </summary>
	void Update ()
	{
		if(GameGUIManager.instance && GameGUIManager.instance.hideIncidentalGUI)
			return;


		if(upgradeTutorialShowing)
		{
			if(!Player.me.currentTurret)
			{
				upgradeTutorialShowing = false;
				upgradeTutorialDone = false;
			}
			else
			{
				if(Player.me.currentTurret)
				{
					if(!Player.me.currentTurret.CanUpgrade() || Player.me.currentTurret.upgrade.cost > Level.instance.gold)
					{
						upgradeTutorialShowing = false;
						upgradeTutorialDone = false;
						return;
					}
				}
				
				if(Player.me.currentTurret.upgrading)
				{
					upgradeTutorialShowing = false;
					upgradeTutorialDone = true;
				}
			}
		}
		else
		{
			if(!upgradeTutorialDone)
			{
				if(Player.me.currentTurret != null && Player.me.currentTurret.upgrading)
				{
					upgradeTutorialDone = true;
				}
			}
		}
	}

	/// <summary>
	/// Marks the tutorial done as soon as the bubble opens, and restarts the timer for the bubble
	/// step.
	/// </summary>
	public void ShowUpgradeBubble()
	{
		highlightUpgrade = true;
		upgradeHighlightStart = NetworkManager.time;
		upgradeTutorialDone = true;
	}

	/// <summary>
	/// A higher GUI.depth puts this behind OnGUI code with a lower depth.
	/// </summary>
	public void OnGUI()
	{
		GUI.depth = 100;
		if(GameGUIManager.instance.hideIncidentalGUI)
			return;

		if(GameGUIManager.instance.HideObjectGUI())
			return;
		
		if (!Level.instance.Started())
			return;

		// While more popups wait, the lifetime shrinks to the slide-in time so a backlog clears
		// faster. For example, if the alpha curve ends at 3 s and the Y curve at 0.5 s, a popup
		// with others waiting goes after 0.5 s.
		if(showing != null)
		{
			float elapsed = NetworkManager.time - lastShowStart;

			float duration = productShowDuration;
			if(pendingHighlights.Count > 0)
			{
				duration = productSlideInDuration;
			}
			
			if(elapsed > duration)
			{
				showing = null;
			}
			else
			{
				// After scaling and flipping, x is shifted by half the screen width so the
				// configured x acts as an offset from centre. The icon, name, cost and shortcut
				// rects are offsets inside this box.
				Rect highlightRect = XGUI.FlipY(XGUI.GScale(productHighlightRect));
				highlightRect.x += (Screen.width/2f);
				float alpha = productHighlightAlphaCurve.Evaluate(elapsed);
				Color guiColor = Color.white;
				guiColor.a = alpha;
				GUI.color = guiColor;
				
				float yOffset = productHighlightYCurve.Evaluate(elapsed)*yChange*XGUI.gscale;
				highlightRect.y-=yOffset;
				
				Rect iconRect = XGUI.GScale(productHighlightIconRect);
				iconRect.x+=highlightRect.x;
				iconRect.y+=highlightRect.y;
				
				Rect nameRect = XGUI.GScale(productHighlightNameRect);
				nameRect.x+=highlightRect.x;
				nameRect.y+=highlightRect.y;
				
				Rect costRect = XGUI.GScale(productHighlightCostRect);
				costRect.x+=highlightRect.x;
				costRect.y+=highlightRect.y;
				
				GUI.skin = ObjectManager.instance.skin;
				GUI.Label(highlightRect, "", GUI.skin.GetStyle("product highlight container"));
				GUI.DrawTexture(iconRect , showing.icon);
				GUI.Label(nameRect, "AVAILABLE\n"+showing.name, GUI.skin.GetStyle("product highlight name"));
				GUI.Label(costRect, ""+showing.cost, GUI.skin.GetStyle("shop shortcut upgrade cost"));
				
				if(XInput.inputType == XInput.InputType.MOUSE)
				{
					Rect shortcutRect = XGUI.GScale(productHighlightShortcutRect);
					shortcutRect.x+=highlightRect.x;
					shortcutRect.y+=highlightRect.y;

					GUI.Label(shortcutRect, ""+showing.shortcut, GUI.skin.GetStyle("product highlight shortcut"));
				}
			}
		}
		else if(pendingHighlights.Count > 0 && Shop.instance.shopShortcutShowOffset <= 0.1f)
		{
			showing = pendingHighlights[0];
			lastShowStart = NetworkManager.time;
			pendingHighlights.Remove(showing);
		}

		if(showingResearch != null)
		{
			float elapsed = NetworkManager.time - lastShowResearchStart;

			float duration = productShowDuration;
			if(pendingResearchHighlights.Count > 0)
			{
				duration = productSlideInDuration;
			}
			
			if(elapsed > duration)
			{
				showingResearch = null;
			}
			else
			{
				// Research popups reuse the product curves, so both kinds share timing.
				Rect highlightRect = XGUI.FlipY(XGUI.GScale(researchHighlightRect));
				highlightRect.x += (Screen.width/2f);
				float alpha = productHighlightAlphaCurve.Evaluate(elapsed);
				Color guiColor = Color.white;
				guiColor.a = alpha;
				GUI.color = guiColor;
				
				float yOffset = productHighlightYCurve.Evaluate(elapsed)*yChange*XGUI.gscale;
				highlightRect.y-=yOffset;
				
				Rect iconRect = XGUI.GScale(researchHighlightIconRect);
				iconRect.x+=highlightRect.x;
				iconRect.y+=highlightRect.y;
				
				Rect nameRect = XGUI.GScale(researchHighlightNameRect);
				nameRect.x+=highlightRect.x;
				nameRect.y+=highlightRect.y;
				
				Rect costRect = XGUI.GScale(researchHighlightCostRect);
				costRect.x+=highlightRect.x;
				costRect.y+=highlightRect.y;
				
				GUI.skin = ObjectManager.instance.skin;
				GUI.Label(highlightRect, "", GUI.skin.GetStyle("product highlight container"));
				GUI.DrawTexture(iconRect , showingResearch.icon);
				GUI.Label(nameRect, "AVAILABLE\n"+showingResearch.name, GUI.skin.GetStyle("product highlight name"));
				GUI.Label(costRect, ""+showingResearch.cost, GUI.skin.GetStyle("shop shortcut diamond cost"));
				
				// The shortcut label is drawn only for mouse input and a non-empty shortcut.
				if(showingResearch.shortcut != string.Empty && XInput.inputType == XInput.InputType.MOUSE)
				{
					Rect shortcutRect = XGUI.GScale(researchHighlightShortcutRect);
					shortcutRect.x+=highlightRect.x;
					shortcutRect.y+=highlightRect.y;
					
					GUI.Label(shortcutRect, ""+showingResearch.shortcut, GUI.skin.GetStyle("product highlight shortcut"));
				}
			}
		}
		else if(pendingResearchHighlights.Count > 0)
		{
			showingResearch = pendingResearchHighlights[0];
			lastShowResearchStart = NetworkManager.time;
			pendingResearchHighlights.Remove(showingResearch);
		}




		if(upgradeTutorialShowing)
		{
			GUI.color = Color.white;

			// Step one shows a bouncing, expanding info button above the shop shortcut, and only
			// while no category is open. Clicking it moves to step two.
			if(!highlightUpgrade)
			{
				if(Shop.instance.selectedCategory == null)
				{
					// ScaleAroundPivot changes GUI.matrix, so it is restored afterwards to keep
					// later drawing unscaled.
					Matrix4x4 backup = GUI.matrix;
					Rect infoRect = Shop.instance.ShopShortcutRect();
					infoRect.y-=infoRect.height*Shop.instance.shopShortcutShowOffset;
					infoRect.y-=3*infoRect.height/4;
					GUI.skin = ObjectManager.instance.skin;
					float offset = -GameGUIManager.instance.bounceForAttention.Evaluate(NetworkManager.time - upgradeHighlightStart) * infoRect.height;
					infoRect.y+=offset;
					
					float scale = GameGUIManager.instance.infoButtonExpandCurve.Evaluate(NetworkManager.time - upgradeHighlightStart);
					GUIUtility.ScaleAroundPivot(new Vector2(scale, scale), infoRect.center);
					if(GUI.Button(infoRect, GameGUIManager.instance.infoButtonTex, GUI.skin.GetStyle("zoom info button")))
					{
						ShowUpgradeBubble();
					}
					GUI.matrix = backup;
				}
			}
			else
			{
				// Step two anchors a text bubble to the shortcut button. With no category open it
				// shows the first message. With categories[0] open it shows the second message and
				// rises by one more button height.
				bool healthCategory = Shop.instance.selectedCategory == Shop.instance.categories[0];
				if(Shop.instance.selectedCategory == null || healthCategory)
				{
					Rect buttonRect = Shop.instance.ShopShortcutRect();
					buttonRect.y-=buttonRect.height*Shop.instance.shopShortcutShowOffset;

					if(healthCategory)
					{
						buttonRect.y-=buttonRect.height;
					}
					
					Rect infoBoxRect = XGUI.GScale(GameGUIManager.instance.zoomInfoBox);
					
					// Centres the box horizontally on the button and places it above the button's
					// middle with room for the tail, then clamps x inside the screen.
					infoBoxRect.x = (buttonRect.x + buttonRect.width/2) - infoBoxRect.width/2;
					infoBoxRect.y = (buttonRect.y + buttonRect.height/2) - infoBoxRect.height - (GameGUIManager.instance.zoomInfoTailRect.height*XGUI.gscale);
					
					if(infoBoxRect.x < 0)
						infoBoxRect.x = 0;
					if(infoBoxRect.x + infoBoxRect.width > Screen.width)
						infoBoxRect.x = Screen.width-infoBoxRect.width;
					
					
					GUI.skin = ObjectManager.instance.skin;

					GUIStyle style = GUI.skin.GetStyle("zoom info text");

					if(healthCategory)
					{
						GUI.Label(infoBoxRect, upgradeInfoMessage2, style);
					}
					else
					{
						GUI.Label(infoBoxRect, upgradeInfoMessage1, style);
					}
					
					// The tail's y inside the box is derived from the style borders, so it sits
					// near the bottom edge.
					float tailY = infoBoxRect.height - style.border.bottom + style.border.top - 4;
					
					Rect tailRect = XGUI.GScale(GameGUIManager.instance.zoomInfoTailRect);
					
					tailRect.x = (buttonRect.x + buttonRect.width/2) - tailRect.width/2 + GameGUIManager.instance.zoomInfoTailRect.x;
					tailRect.y = infoBoxRect.y + tailY + GameGUIManager.instance.zoomInfoTailRect.y;
					GUI.DrawTexture(tailRect, GameGUIManager.instance.zoomInfoBoxTail);

					Rect closeRect = XGUI.GScale(GameGUIManager.instance.infoZoomCloseRect);
					closeRect.x += infoBoxRect.x;
					closeRect.y += infoBoxRect.y;
					
					// Closing hides both steps. upgradeTutorialDone stays true from
					// ShowUpgradeBubble.
					if(XGUI.Button(closeRect, "", GUI.skin.GetStyle("zoom close button")))
					{
						highlightUpgrade = false;
						upgradeTutorialShowing = false;
					}
				}
			}
		}
	}
}
