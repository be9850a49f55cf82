// Job 2, the title menu: each NNTitle button reaches IntroScene.OnClick and does its case.
using UnityEngine;
using Xunit;

public class TitleTests : ProgressTest
{
	[Fact]
	public void TitleButtonsLogInAskToRegisterForCoopLogOutOpenTheBestiaryPlayAndQuit()
	{
		Scenes.Title();
		NNTitle title = NNTitle.instance;

		Click(Scenes.Button("Log In", title, "OnClickLogin"));
		Assert.Equal(NNMODE.LOGIN, NNManager.instance.mode);
		LoginRegisterManager.instance.SendMessage("RunCancelCallback");
		Assert.Equal(NNMODE.TITLE, NNManager.instance.mode);

		// Co-op with no login and no guest name: the game asks to register instead of connecting.
		Click(Scenes.Button("Coop", title, "OnClickCoop"));
		Assert.Equal(NNMODE.REGISTER, NNManager.instance.mode);
		Assert.False(NetworkManager.connected);

		XPlayerPrefs.SetString("lastUserName", "tester");
		CustomiseManager.instance.ChooseSpiderColour("red");
		Click(Scenes.Button("Log Out", title, "OnClickLogout"));
		Assert.False(XPlayerPrefs.HasKey("lastUserName"));
		Assert.Equal("green", CustomiseManager.instance.chosenColour.name);

		Click(Scenes.Button("Bestiary", title, "OnClickZoo"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "__bestiary", 200));

		// A new Steam player skips registering and goes to the tutorial: the title stands down and the campaign starts.
		Scenes.Title();
		Click(Scenes.Button("Play", NNTitle.instance, "OnClickPlay"));
		Assert.False(IntroScene.instance.enabled);
		Assert.True(CampaignMap.instance.enabled);
		Assert.True(WebSocial.guestLogin);

		Scenes.Title();
		IntroScene.instance.SendMessage("OnClick", "quit");
		Assert.True(Engine.quitRequested);
	}
}
