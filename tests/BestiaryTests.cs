// Job 17, the bestiary: species met in a level are recorded, announced as new once, and shown in the bestiary's cages.
using UnityEngine;
using Xunit;

public class BestiaryTests : ProgressTest
{
	static GameObject Monster(string friendlyName)
	{
		GameObject go = new GameObject(friendlyName);
		go.AddComponent<Stats>().friendlyName = friendlyName;
		return Engine.Prefab(go);
	}

	static BestiaryCage Cage(string creature, GameObject monster)
	{
		BestiaryCage cage = new GameObject("cage " + creature).AddComponent<BestiaryCage>();
		cage.creatureName = creature;
		cage.monster = monster.GetComponent<Item>();
		cage.activated = new GameObject("model");
		cage.activated.transform.parent = cage.transform;
		return cage;
	}

	[Fact]
	public void SpeciesMetAreAnnouncedOnceAndOnlyTheyAreShownInTheBestiary()
	{
		Scenes.Boot(Scenes.SpeciesPanels);
		GameObject woof = Monster("woof"), zapper = Monster("zapper"), creeper = Monster("creeper"), nameless = Monster("");
		Scenes.Scene(3, "_stage1", () => new GameObject("Global Events").AddComponent<GlobalGameEventListener>());
		Scenes.Scene(2, "__bestiary", () =>
		{
			// The bestiary's camera orbits the cages with no player about.
			MouseOrbitAndZoomCamera.instance.workWhenPaused = true;
			Bestiary bestiary = new GameObject("Bestiary").AddComponent<Bestiary>();
			bestiary.cages = new BestiaryCage[] { Cage("woof", woof), Cage("zapper", zapper), Cage("creeper", creeper) };
		});
		Scenes.Load("_stage1");

		// Monsters come into the level as the spawners bring them, each recorded as it arrives.
		foreach (GameObject monster in new GameObject[] { woof, zapper, nameless })
			LevelManager.instance.RecordSpeciesEncountered((GameObject)Object.Instantiate(monster));
		Assert.True(NNNewSpecies.instance.root.activeSelf);
		Assert.Equal("woof", NNNewSpecies.instance.label.text);
		// The next species waits its turn; a nameless one is never recorded.
		Engine.RunFor(11f);
		Assert.Equal("zapper", NNNewSpecies.instance.label.text);
		Assert.False(XPlayerPrefs.HasKey("encountered-"));
		// Meeting woof again announces nothing.
		Engine.RunFor(11f);
		Assert.False(NNNewSpecies.instance.root.activeSelf);
		LevelManager.instance.RecordSpeciesEncountered((GameObject)Object.Instantiate(woof));
		Engine.Step();
		Assert.False(NNNewSpecies.instance.root.activeSelf);

		LevelManager.instance.LoadBestiary();
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "__bestiary", 200));
		Engine.RunFor(1f);
		Bestiary zoo = Bestiary.instance;
		Assert.True(zoo.cages[0].discovered && zoo.cages[1].discovered);
		Assert.False(zoo.cages[2].discovered);
		Assert.False(zoo.cages[2].activated.activeSelf);
		Assert.Equal("cage 1 - woof", NNZoo.instance.nameOfThing.text);
		GameObject next = Scenes.Button("Next", NNZoo.instance, "OnClickNext");
		Click(next);
		Engine.RunFor(2f);
		Assert.Equal("cage 2 - zapper", NNZoo.instance.nameOfThing.text);
		Click(next);
		Engine.RunFor(2f);
		Assert.Equal("UNKNOWN SPECIES", NNZoo.instance.nameOfThing.text);
	}
}
