// Customising the spider: colour, decal and clothing picked at the hub's stations or on the customise screen
// are saved and come back with the next level; clothing bought on the screen with diamonds, a piece the diamonds do not
// cover refused.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class CustomiseTests : EngineTest
{
	static Clothing Piece(string name, ClothingAttachment.Type type, int cost)
	{
		Clothing c = Make(name).AddComponent<Clothing>();
		c.baseName = name;
		c.clothingType = type;
		c.diamondCost = cost;
		return (Clothing)Engine.Prefab(c.gameObject).GetComponent<Clothing>();
	}

	static T Station<T>(string name, Vector3 at) where T : Component
	{
		GameObject go = Make(name);
		go.transform.position = at;
		go.AddComponent<MeshRenderer>();
		return go.AddComponent<T>();
	}

	/// <summary>A button as the customise screen's panels copy it: its click sent to the panel with the button as
	/// origin and then ticking its radio box, centred in the grid, marked locked and selected.</summary>
	static NNDraggableButton Entry()
	{
		NNDraggableButton b = Make("Entry").AddComponent<NNDraggableButton>();
		b.eventSender = b.gameObject.AddComponent<ButtonEventCallBack>();
		b.checkBox = b.gameObject.AddComponent<UICheckbox>();
		b.gameObject.AddComponent<CenterGrid>();
		b.keys = b.gameObject.AddComponent<UIButtonKeysCallback>();
		b.bg = b.gameObject.AddComponent<UISprite>();
		b.sprite = Make("Picture", b.transform).AddComponent<UITexture>();
		b.label = Make("Name", b.transform).AddComponent<UILabel>();
		b.price = Make("Price", b.transform).AddComponent<UILabel>();
		b.lockedSprite = Make("Padlock", b.transform).AddComponent<UISprite>();
		b.selectedSprite = Make("Selected", b.transform).AddComponent<UISprite>();
		Engine.Prefab(b.gameObject);
		return b;
	}

	/// <summary>One of the screen's swiped pickers: a draggable panel holding the grid, the point it centres on and
	/// the button it copies.</summary>
	static T Picker<T>(string name, Transform parent, NNDraggableButton entry) where T : Component
	{
		T picker = Make(name, parent).AddComponent<T>();
		UIDraggablePanel drag = Make("Drag", picker.transform).AddComponent<UIDraggablePanel>();
		typeof(T).GetField("dragPanel").SetValue(picker, drag);
		typeof(T).GetField("gridParent").SetValue(picker, Make("Grid", drag.transform).AddComponent<UIGrid>());
		typeof(T).GetField("gridCenter").SetValue(picker, Make("Center", picker.transform).transform);
		typeof(T).GetField("buttonPrefab").SetValue(picker, entry);
		return picker;
	}

	/// <summary>The customise screen under the UI root: colour and decal pickers, a hat and a mouth clothing panel
	/// with their buy buttons, and the OK button.</summary>
	static NNCustomize Screen(Transform ui)
	{
		NNCustomize screen = Make("NNCustomize", ui).AddComponent<NNCustomize>();
		screen.childToHide = Scenes.Panel("Customise Panel", screen.transform);
		screen.anim = screen.childToHide.animation;
		NNDraggableButton entry = Entry();
		screen.colorPanel = Picker<NNColorPanel>("Colours", screen.childToHide.transform, entry);
		screen.decalPanel = Picker<NNDecalPanel>("Decals", screen.childToHide.transform, entry);
		screen.clothingPanels = new List<NNClothingPanel>();
		foreach (ClothingAttachment.Type type in new[] { ClothingAttachment.Type.HAT, ClothingAttachment.Type.MOUTH })
		{
			NNClothingPanel clothes = Picker<NNClothingPanel>(type + " Clothes", screen.childToHide.transform, entry);
			clothes.clothingType = type;
			clothes.clearButtonPrefab = entry;
			clothes.buyButton = Scenes.Button("Buy", clothes, "BuySelected");
			clothes.priceLabel = Make("Price", clothes.transform).AddComponent<UILabel>();
			clothes.bonusGauges = new List<NNClothingPanel.BonusGauge>();
			screen.clothingPanels.Add(clothes);
		}
		Scenes.Button("OK", screen, "GoBack", screen.childToHide.transform);
		return screen;
	}

	/// <summary>The entry of the panel's grid with this name.</summary>
	static GameObject In(UIGrid grid, string name)
	{
		return grid.transform.Find(name).gameObject;
	}

	/// <summary>The level, with the spider's colours, decals and clothes, an outfit on the player (a hat and a mouth
	/// slot), the inventory panel and the station sounds.</summary>
	static LevelScene Level(System.Action<LevelScene> stations = null)
	{
		return LevelScene.Load(s =>
		{
			CustomiseManager customise = Find<CustomiseManager>();
			customise.spiderColours = new CustomiseManager.SpiderColour[] { new CustomiseManager.SpiderColour { name = "green", color = Color.green }, new CustomiseManager.SpiderColour { name = "red", color = Color.red } };
			customise.spiderDecals = new CustomiseManager.SpiderDecal[] { new CustomiseManager.SpiderDecal { name = "plain" }, new CustomiseManager.SpiderDecal { name = "stripes", tex = new Texture2D(8, 8) } };
			customise.allClothing = new List<Clothing> { Piece("hat", ClothingAttachment.Type.HAT, 20), Piece("scarf", ClothingAttachment.Type.MOUTH, 20), Piece("grin", ClothingAttachment.Type.MOUTH, 50) };
			foreach (ClothingAttachment.Type slot in new[] { ClothingAttachment.Type.HAT, ClothingAttachment.Type.MOUTH })
			{
				GameObject socket = Make(slot + " slot");
				socket.transform.parent = s.player.transform;
				socket.AddComponent<ClothingAttachment>().type = slot;
			}
			s.player.gameObject.AddComponent<Outfit>();
			GameObject inventory = Make("NNInventory");
			inventory.transform.parent = s.ui;
			inventory.AddComponent<NNInventory>();
			ObjectManager objects = Find<ObjectManager>();
			objects.paintSound = objects.decalStampSound = objects.clothingStandSound = LevelScene.Effect("Station Sound");
			if (stations != null) stations(s);
		});
	}

	[Fact]
	public void StationsChoicesAreSavedAndComeBack()
	{
		PaintPotCustomise pot = null;
		DecalStamp stamp = null;
		ClothingStandCustomise stand = null;
		Level(s =>
		{
			pot = Station<PaintPotCustomise>("Paint Pot", new Vector3(2f, 0f, -4f));
			pot.colourName = "red";
			pot.paint = pot.GetComponent<MeshRenderer>();
			stamp = Station<DecalStamp>("Decal Stamp", new Vector3(-2f, 0f, -4f));
			stamp.decalName = "stripes";
			stamp.decal = stamp.GetComponent<MeshRenderer>();
			stand = Station<ClothingStandCustomise>("Hat Stand", new Vector3(0f, 0f, -6f));
			stand.clothingName = "hat";
			stand.type = ClothingAttachment.Type.HAT;
			stand.customizeObject = Make("Hat On Stand");
		});

		// Clicks on the stations, as the player's interaction sends them.
		Engine.Step();
		pot.SendMessage("XOnMouseUp");
		stamp.SendMessage("XOnMouseUp");
		stand.SendMessage("XOnMouseUp");
		Assert.Equal(Color.red, Player.me.skinColour);
		Assert.False(stand.customizeObject.activeSelf);

		// The next level: the spider comes back red, striped, in its hat.
		NextLevel("hat");
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>The next level loaded: the spider comes back red and striped, wearing these.</summary>
	static void NextLevel(params string[] worn)
	{
		Engine.Reset();
		LevelScene scene = Level();
		Engine.RunFor(0.5f);
		Assert.Equal(Color.red, scene.player.skinColour);
		Assert.Equal("stripes", CustomiseManager.instance.chosenDecal.name);
		Assert.Equal(worn, CustomiseManager.instance.wornClothing.ConvertAll(c => c.baseName));
		Assert.Equal(worn.Length, scene.player.GetComponentsInChildren<Clothing>().Length);
	}

	[Fact]
	public void TheScreenPicksColourAndDecalBuysWhatTheDiamondsCoverWearsOwnedClothesAndItAllComesBack()
	{
		// 30 diamonds, and the hat owned and worn.
		XPlayerPrefs.SetInt("resources-forest", 30);
		XPlayerPrefs.SetInt("inventory-hat", 1);
		XPlayerPrefs.SetString("player-clothing", "hat");
		LSCustomize station = null;
		NNCustomize screen = null;
		Level(s =>
		{
			station = Station<LSCustomize>("Customise Station", new Vector3(2f, 0f, -4f));
			screen = Screen(s.ui);
		});
		Engine.Step();
		station.SendMessage("XOnMouseUp");
		Engine.Step();
		NNClothingPanel hats = screen.clothingPanels[0], mouths = screen.clothingPanels[1];

		Click(In(screen.colorPanel.gridParent, "red"));
		Click(In(screen.decalPanel.gridParent, "stripes"));
		Assert.Equal(Color.red, Player.me.skinColour);
		Assert.Equal("stripes", CustomiseManager.instance.chosenDecal.name);

		// 30 diamonds do not buy the 50-diamond grin; they buy the scarf, which is unlocked and put on.
		Click(In(mouths.gridParent, "grin"));
		Click(mouths.buyButton);
		Assert.Equal(30, ResearchResourceManager.instance.resource);
		Click(In(mouths.gridParent, "scarf"));
		Click(mouths.buyButton);
		Assert.Equal(10, ResearchResourceManager.instance.resource);
		Assert.False(mouths.buyButton.activeSelf);
		Assert.Contains(CustomiseManager.instance.GetClothing("scarf")[0], NNInventory.instance.items);

		// The hat panel's clear entry takes the hat off; the owned hat, chosen, goes back on.
		Click(In(hats.gridParent, "00 CLEAR"));
		Assert.Equal(new[] { "scarf" }, CustomiseManager.instance.wornClothing.ConvertAll(c => c.baseName));
		Click(In(hats.gridParent, "hat"));
		Click(screen.childToHide.transform.Find("OK").gameObject);
		Engine.RunFor(1f);
		Assert.False(screen.childToHide.activeSelf);

		// The next level: the spider comes back red, striped, in its scarf and hat; the scarf stays bought.
		NextLevel("scarf", "hat");
		Assert.Equal(10, ResearchResourceManager.instance.resource);
		Assert.True(CustomiseManager.instance.BuyInventoryItem("scarf"));
		Assert.Equal(10, ResearchResourceManager.instance.resource);
		Assert.Empty(Engine.exceptions);
	}
}
