// Research: the research pods of a level spend diamonds on an upgrade whose parent is researched, refuse one
// the diamonds do not cover, and clearing progress takes the research back; a pod's zoom closes on a camera without
// depth of field; the research manager, looked up by a chest that wakes before it, stays and loads the research; a
// research button keeps the affordability it was told while locked.
using UnityEngine;
using Xunit;

public class ResearchTests : EngineTest
{
	/// <summary>A research pod with its buy button (a world button sending OnClickButton), padlock, signs, turntable and
	/// the power cable that leads to it.</summary>
	static ResearchPod Pod(string research, Vector3 at)
	{
		GameObject go = Make("pod " + research);
		go.transform.position = at;
		GameObject cable = Make("cable " + research, go.transform);
		cable.AddComponent<MeshRenderer>().sharedMaterials = new Material[] { new Material((Shader)null), new Material((Shader)null) };
		cable.AddComponent<ResearchPowerCable>().poweredMaterial = new Material((Shader)null);
		ResearchPod pod = go.AddComponent<ResearchPod>();
		pod.researchName = research;
		pod.prefab = LevelScene.Effect(research + " turret");
		pod.interactionTransform = pod.closeTransform = pod.interactCenter = go.transform;
		GameObject button = Make("Buy", go.transform);
		LevelScene.Box(button, Vector3.one);
		pod.button = button.AddComponent<Animator>();
		OnInteractSendMessage press = button.AddComponent<OnInteractSendMessage>();
		press.target = go;
		press.message = "OnClickButton";
		pod.padLock = Make("Padlock", go.transform).AddComponent<Animator>();
		pod.availableUpgrade = Make("Available", go.transform);
		pod.notEnoughDiamond = Make("Not Enough", go.transform);
		pod.notEnoughDiamondsFoReal = Make("Not Enough Sign", go.transform);
		pod.upgradeCost = Make("Cost", go.transform);
		pod.noBlueprint = Make("No Blueprint", go.transform);
		pod.researchedGUI = Make("Researched", go.transform);
		pod.pod = LevelScene.Anim(go, "blueprinting", "research", "unlock", "lock", "no blueprint");
		pod.description = Make("Description", go.transform).AddComponent<MultilineToTextMesh>();
		pod.description.textMesh = pod.description.gameObject.AddComponent<TextMesh>();
		pod.armor = Make("Armour", go.transform);
		pod.range = Make("Range", go.transform);
		pod.power = Make("Power", go.transform);
		pod.armorText = pod.armor.AddComponent<TextMesh>();
		pod.rangeText = pod.range.AddComponent<TextMesh>();
		pod.powerText = pod.power.AddComponent<TextMesh>();
		pod.instanceTurnTable = Make("Turntable", go.transform).transform;
		pod.instanceTurnTable.gameObject.AddComponent<ParticleSystem>();
		pod.audio = go.AddComponent<AudioSource>();
		return pod;
	}

	[Fact]
	public void APodSpendsDiamondsOnAnUpgradeRefusesOneTooDearAndClearingTakesTheResearchBack()
	{
		XPlayerPrefs.SetInt("resources-forest", 15);
		ResearchPod mk2 = null, mk3 = null;
		LevelScene scene = LevelScene.Load(s =>
		{
			// Set on the scene's manager before it wakes (its instance getter would make it think it is a second copy).
			Scenes.Researchable(Scenes.Research("laser", null, 0, true), Scenes.Research("laser mk2", "laser", 10), Scenes.Research("laser mk3", "laser mk2", 30));
			GameGUIManager gui = Find<GameGUIManager>();
			gui.clickSound = gui.clickSoundHeavy = new AudioClip("click", 0.1f);
			Find<Camera>().gameObject.AddComponent<DepthOfFieldScatter>();
			mk2 = Pod("laser mk2", new Vector3(0f, 0f, -2f));
			mk3 = Pod("laser mk3", new Vector3(8f, 0f, -2f));
		});
		Engine.RunFor(0.5f);
		Assert.True(mk2.availableUpgrade.activeSelf);
		Assert.True(ResearchPowerCable.Find("laser mk2").powered);
		Assert.True(mk3.padLock.gameObject.activeSelf);

		// The player at the mk2 pod opens it and presses its buy button.
		Tap("Interact");
		Assert.True(GameGUIManager.instance.infoZoomActive);
		mk2.button.SendMessage("XOnMouseUp");
		Assert.Equal(5, ResearchResourceManager.instance.resource);
		Assert.Equal(5, XPlayerPrefs.GetInt("resources-forest", 0));
		Assert.True(ResearchResourceManager.instance.IsResearchedCampaign("laser mk2"));
		Assert.True(mk2.researchedGUI.activeSelf);
		Assert.Equal(1, mk2.instanceTurnTable.childCount);
		Assert.False(ResearchPowerCable.Find("laser mk2").powered);

		// mk3's parent is now researched, but 5 diamonds do not cover 30: its button stays off and a press does nothing.
		Assert.True(mk3.notEnoughDiamond.activeSelf);
		Assert.False(mk3.button.gameObject.activeSelf);
		mk3.button.SendMessage("XOnMouseUp");
		Assert.False(ResearchResourceManager.instance.IsResearchedCampaign("laser mk3"));
		Assert.Equal(5, ResearchResourceManager.instance.resource);

		// Clear progress, past the campaign's part (which reports to Steam, not running here), clears the research.
		ResearchResourceManager.instance.ClearResearch();
		Assert.False(ResearchResourceManager.instance.IsResearchedCampaign("laser mk2"));
		Assert.Equal(0, XPlayerPrefs.GetInt("resources-forest", -1));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void APodsResearchedSignWakingItsSoundStillLetsTheNextPodLearnOfTheResearch()
	{
		XPlayerPrefs.SetInt("resources-forest", 15);
		ResearchPod mk2 = null, mk3 = null;
		LevelScene.Load(s =>
		{
			Scenes.Researchable(Scenes.Research("laser", null, 0, true), Scenes.Research("laser mk2", "laser", 10), Scenes.Research("laser mk3", "laser mk2", 30));
			GameGUIManager gui = Find<GameGUIManager>();
			gui.clickSound = gui.clickSoundHeavy = new AudioClip("click", 0.1f);
			mk2 = Pod("laser mk2", new Vector3(0f, 0f, -2f));
			// The sign is off in the scene, so its sound (a game event listener) first wakes when the research is done.
			mk2.researchedGUI.SetActive(false);
			mk2.researchedGUI.AddComponent<AudioSource>();
			mk2.researchedGUI.AddComponent<PlaySoundAwakeDelayed>();
			mk3 = Pod("laser mk3", new Vector3(8f, 0f, -2f));
		});
		Engine.RunFor(0.5f);

		Tap("Interact");
		mk2.button.SendMessage("XOnMouseUp");
		Assert.True(mk2.researchedGUI.activeSelf);
		Assert.True(mk3.notEnoughDiamond.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AResearchButtonUnlockedAfterTheDiamondsFellShowsItTooDear()
	{
		NNHierarchicalButton button = Make("Button").AddComponent<NNHierarchicalButton>();
		button.imageHolder = button.gameObject.AddComponent<UITexture>();
		button.ok = Make("OK", button.transform);
		button.tooExpensive = Make("Too Expensive", button.transform);
		button.Locked(true);
		button.TooMuch(true);
		button.Locked(false);
		Assert.True(button.tooExpensive.activeSelf);
		Assert.False(button.ok.activeSelf);
	}

	[Fact]
	public void APodsZoomClosesOnACameraWithoutDepthOfField()
	{
		LevelScene.Load(s =>
		{
			GameGUIManager gui = Find<GameGUIManager>();
			gui.clickSound = gui.clickSoundHeavy = new AudioClip("click", 0.1f);
			Pod("laser mk2", new Vector3(0f, 0f, -2f));
		});
		Engine.RunFor(0.5f);
		Tap("Interact");
		Assert.True(GameGUIManager.instance.infoZoomActive);

		Tap(KeyCode.Escape);
		Assert.True(Engine.RunUntil(() => !GameGUIManager.instance.infoZoomActive, 300));
		Assert.True(MouseOrbitAndZoomCamera.instance.enabled);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AManagerLookedUpByAChestThatWakesBeforeItStaysAndLoadsTheResearch()
	{
		XPlayerPrefs.SetInt("resources-forest", 15);
		LevelScene scene = new LevelScene();
		Engine.AddScene(2, LevelScene.levelName, () =>
		{
			// Placed ahead of the managers, the chest wakes first and looks the manager up.
			ResearchItem chest = Make("Chest").AddComponent<ResearchItem>();
			chest.researchThing = "laser mk2";
			chest.createMission = false;
			scene.Build();
		});
		Application.LoadLevel(LevelScene.levelName);
		Engine.RunFor(0.5f);

		Assert.True(Find<ResearchResourceManager>());
		Assert.Equal(15, ResearchResourceManager.instance.resource);
		Assert.True(ResearchResourceManager.instance.IsResearchedCampaign("laser"));
		Assert.Empty(Engine.exceptions);
	}
}
