// Job 15, customising the spider: colour, decal and clothing picked at the hub's stations are saved and come back with
// the next level; clothing bought with diamonds, a piece the diamonds do not cover refused.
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
	public void StationsAndBoughtClothesAreSavedAndComeBackAndTooFewDiamondsAreRefused()
	{
		XPlayerPrefs.SetInt("resources-forest", 30);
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
		CustomiseManager customise = CustomiseManager.instance;

		// 30 diamonds do not buy the 50-diamond grin; they buy the scarf, which is put on. (Nothing in the game calls
		// BuyInventoryItem: the clothing panel's buy button does nothing, so the purchase is made here directly.)
		Assert.False(customise.BuyInventoryItem("grin"));
		Assert.True(customise.BuyInventoryItem("scarf"));
		Assert.Equal(10, ResearchResourceManager.instance.resource);
		Assert.Contains(customise.GetClothing("scarf")[0], NNInventory.instance.items);

		// Clicks on the stations, as the player's interaction sends them.
		Engine.Step();
		pot.SendMessage("XOnMouseUp");
		stamp.SendMessage("XOnMouseUp");
		stand.SendMessage("XOnMouseUp");
		Assert.Equal(Color.red, Player.me.skinColour);
		Assert.False(stand.customizeObject.activeSelf);

		// The next level: the spider comes back red, striped, in its hat and scarf; the scarf stays bought.
		Engine.Reset();
		LevelScene scene = Level();
		Engine.RunFor(0.5f);
		Assert.Equal(Color.red, scene.player.skinColour);
		Assert.Equal("stripes", CustomiseManager.instance.chosenDecal.name);
		Assert.Equal(new[] { "scarf", "hat" }, CustomiseManager.instance.wornClothing.ConvertAll(c => c.baseName));
		Assert.Equal(2, scene.player.GetComponentsInChildren<Clothing>().Length);
		Assert.Equal(10, ResearchResourceManager.instance.resource);
		Assert.True(CustomiseManager.instance.BuyInventoryItem("scarf"));
		Assert.Equal(10, ResearchResourceManager.instance.resource);
		Assert.Empty(Engine.exceptions);
	}
}
