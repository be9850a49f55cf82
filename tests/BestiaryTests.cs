// The bestiary: species met in a level are recorded, announced as new once, and shown in the bestiary's cages.
using UnityEngine;
using Xunit;

public class BestiaryTests : EngineTest
{
	static GameObject Monster(string friendlyName)
	{
		GameObject go = Make(friendlyName);
		go.AddComponent<Rigidbody>().isKinematic = true;
		go.AddComponent<Stats>().friendlyName = friendlyName;
		return Engine.Prefab(go);
	}

	/// <summary>The bestiary's panel in the UI: the cage's name and description, typed out again on each change.</summary>
	static void ZooPanel(Transform ui)
	{
		NNZoo zoo = Make("NNZoo", ui).AddComponent<NNZoo>();
		zoo.childToHide = Scenes.Panel("Zoo Panel", zoo.transform);
		zoo.anim = zoo.childToHide.animation;
		zoo.nameOfThing = Make("Name", zoo.childToHide.transform).AddComponent<UILabel>();
		zoo.nameOfThing.gameObject.AddComponent<NNTypewriterRegen>();
		zoo.description = Make("Description", zoo.childToHide.transform).AddComponent<UILabel>();
		zoo.description.gameObject.AddComponent<NNTypewriterRegen>();
	}

	/// <summary>The bestiary scene: its managers, a camera orbiting the cages (no player about) and a cage per species.</summary>
	static void BestiaryScene(params GameObject[] monsters)
	{
		Scenes.Managers();
		Find<MouseOrbitAndZoomCamera>().workWhenPaused = true;
		Make("CampaignMap").AddComponent<CampaignMap>();
		Make("TutorialArrow").AddComponent<TutorialArrow>();
		Bestiary bestiary = Make("Bestiary").AddComponent<Bestiary>();
		bestiary.cages = System.Array.ConvertAll(monsters, m =>
		{
			BestiaryCage cage = Make("cage " + m.name).AddComponent<BestiaryCage>();
			cage.creatureName = m.name;
			cage.monster = m.GetComponent<Item>();
			cage.activated = Make("Model", cage.transform);
			return cage;
		});
		Make("Level").AddComponent<Level>();
	}

	[Fact]
	public void SpeciesMetAreAnnouncedOnceAndOnlyTheyAreShownInTheBestiary()
	{
		GameObject woof = null, zapper = null, creeper = null, nameless = null;
		LevelScene.Load(s =>
		{
			woof = Monster("woof");
			zapper = Monster("zapper");
			creeper = Monster("creeper");
			nameless = Monster("");
			ZooPanel(s.ui);
		});
		Engine.AddScene(3, "__bestiary", () => BestiaryScene(woof, zapper, creeper));

		// Monsters come into the level as the spawners bring them, each recorded as it arrives.
		foreach (GameObject monster in new GameObject[] { woof, zapper, nameless })
			LevelManager.instance.RecordSpeciesEncountered((GameObject)Object.Instantiate(monster));
		NNNewSpecies banner = NNNewSpecies.instance;
		Assert.True(banner.root.activeSelf);
		Assert.Equal("woof", banner.label.text);
		// The next species waits its turn; a nameless one is never recorded.
		Engine.RunFor(11f);
		Assert.Equal("zapper", banner.label.text);
		Assert.False(XPlayerPrefs.HasKey("encountered-"));
		// Meeting woof again announces nothing.
		Engine.RunFor(11f);
		Assert.False(banner.root.activeSelf);
		LevelManager.instance.RecordSpeciesEncountered((GameObject)Object.Instantiate(woof));
		Engine.Step();
		Assert.False(banner.root.activeSelf);

		LevelManager.instance.LoadBestiary();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "__bestiary", 200));
		Engine.RunFor(1f);
		BestiaryCage[] cages = Bestiary.instance.cages;
		Assert.True(cages[0].discovered && cages[1].discovered);
		Assert.False(cages[2].discovered);
		Assert.False(cages[2].activated.activeSelf);
		Assert.Equal("cage 1 - woof", NNZoo.instance.nameOfThing.text);
		GameObject next = Scenes.Button("Next", NNZoo.instance, "OnClickNext");
		Click(next);
		Engine.RunFor(2f);
		Assert.Equal("cage 2 - zapper", NNZoo.instance.nameOfThing.text);
		Click(next);
		Engine.RunFor(2f);
		Assert.Equal("UNKNOWN SPECIES", NNZoo.instance.nameOfThing.text);
		// No player here: the player left behind in the level does not end the bestiary in a defeat.
		Assert.False(Level.instance.Ended());
		Assert.Empty(Engine.exceptions);
	}
}
