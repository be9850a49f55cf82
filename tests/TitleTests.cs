// The title menu: NNTitle's buttons, wired by UIButtonMessage as the title prefab wires them, reach IntroScene.OnClick;
// with the test's own Steam client the title opens only once the client owns the game.
using System;
using ManagedSteam;
using UnityEngine;
using Xunit;

public class TitleTests : EngineTest
{
	static GameObject Button(string name, string functionName)
	{
		return Scenes.Button(name, NNTitle.instance, functionName, NNTitle.instance.root.transform);
	}

	[Fact]
	public void TitleButtonsReachIntroSceneAndTheSteamErrorStillEndsTheGame()
	{
		XPlayerPrefs.SetString("lastUserName", "Tess");
		// The refusal keeps the title hidden, and hidden buttons take no clicks; the panel is shown as it
		// would be past the check. The check itself is left as it is and still ends the game below.
		Scenes.Title();

		Click(Button("Log out", "OnClickLogout"));
		Click(Button("Log in", "OnClickLogin"));
		Engine.RunFor(1f);

		Assert.False(XPlayerPrefs.HasKey("lastUserName"));
		Assert.True(SetCameraFX.blurEffect);
		Assert.Equal(NNMODE.STEAM_ERROR, NNManager.instance.mode);
		Assert.Empty(Engine.exceptions);
		Engine.RunFor(10f);
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void CoopAsksANewPlayerToRegisterBestiaryLoadsPlayStartsTheTutorialAndQuitQuits()
	{
		// Co-op with no login and no guest name: the game asks to register (blurring the title) instead of
		// connecting; the register form's cancel lifts the blur.
		Scenes.Title();
		Click(Button("Coop", "OnClickCoop"));
		Assert.True(SetCameraFX.blurEffect);
		Assert.False(NetworkManager.connected);
		LoginRegisterManager.instance.SendMessage("RunCancelCallback");
		Assert.False(SetCameraFX.blurEffect);

		Click(Button("Bestiary", "OnClickZoo"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "__bestiary", 200));

		// A new Steam player skips registering and goes to the tutorial: the title stands down and the campaign
		// starts (its stats then go to Steam, which is not running: the tutorial load stops there).
		Scenes.Title();
		Click(Button("Play", "OnClickPlay"));
		Assert.False(IntroScene.instance.enabled);
		Assert.True(CampaignMap.instance.enabled);
		Assert.True(WebSocial.guestLogin);

		Scenes.Title();
		IntroScene.instance.SendMessage("OnClick", "quit");
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void AStartedSteamClientStillRefusesUnpaidAndOwnedTheTitleOpensWherePlayStartsTheTutorialThenTheLevelSelect()
	{
		SteamClient client = SteamClient.Start(76561190000000001, "Tess");
		Scenes.Title();
		Assert.Equal(NNMODE.STEAM_ERROR, NNManager.instance.mode);
		Assert.False(Social.localUser.authenticated);
		Engine.RunFor(10.5f);
		Assert.True(Engine.quitRequested);

		// The app id that SteamManager checks.
		client.bought[480] = DateTime.UtcNow;
		Scenes.Title();
		Assert.Equal(NNMODE.TITLE, NNManager.instance.mode);
		Assert.Equal("Tess", Social.localUser.userName);
		Engine.AddScene(3, "Tutorial", Scenes.Loaded);
		Click(Button("Play", "OnClickPlay"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "Tutorial", 300));

		// The game started again for a player who has played the tutorial: the Steam id saved at the sign-in came
		// back from the cloud with the prefs, and Play goes to the level select.
		Restart();
		XPlayerPrefs.SetInt("level-completed-Tutorial", 1);
		Scenes.Title();
		Assert.True(SteamManager.CheckOffline());
		Assert.Equal(NNMODE.TITLE, NNManager.instance.mode);
		Engine.AddScene(3, Scenes.levelSelect, Scenes.Loaded);
		Click(Button("Play", "OnClickPlay"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == Scenes.levelSelect, 300));
		Assert.Empty(Engine.exceptions);
	}
}
