// Pause menu and settings: GameGUIManager's OnGUI menus driven by their buttons and sliders; clear progress
// with the test's own Steam client, for a guest and for the player signed in through Steam.
using System;
using ManagedSteam;
using UnityEngine;
using Xunit;

public class SettingsTests : EngineTest
{
	[Fact]
	public void PauseMenuChangesDisplayAndControlPrefsAndClearsProgressOnlyOnYes()
	{
		SteamClient client = SteamClient.Start(76561190000000003, "Tess");
		XPlayerPrefs.SetInt("level-completed-levelone", 1);
		XPlayerPrefs.SetInt("level-score-levelone", 40);
		// The chat's manager, which the campaign tells it is out of a game.
		Engine.BuildScene(() => Scenes.UI(true));
		// The campaign's cleared state lists the achievements anew.
		GameGUIManager gui = Scenes.Load(() => { Make("SteamManager").AddComponent<SteamManager>(); Scenes.Customise(); Scenes.Achievements(); });
		Tap(KeyCode.Escape);
		Assert.True(gui.paused);

		Press("DISPLAY OPTIONS");
		Press("1280x720@60Hz");
		Press("1600x900@60Hz");
		Press("APPLY");
		Assert.Equal(1600, Screen.width);
		Press("CONFIRM");
		Assert.Equal("1600x900@60", PlayerPrefs.GetString("resolution", ""));
		Press("BACK");

		// The controls' toggles have no text: pressing "" flips each of them.
		Press("CONTROL OPTIONS");
		Press("");
		Assert.Equal(1, PlayerPrefs.GetInt("invertMouseLook"));
		Assert.Equal(1, PlayerPrefs.GetInt("DisableScreenshake"));
		Assert.Equal(0, PlayerPrefs.GetInt("PauseInBG"));
		Press("BACK");

		// The sound sliders, in the order drawn: master, music, dialogue, voice chat, effects.
		Press("AUDIO OPTIONS");
		GUI.Slide(1, 0.25f);
		Engine.Step();
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("musicVolume", 0f));
		Press("BACK");

		Press("BACK");
		Assert.False(gui.paused);
		PlayerPrefs.UseFolder(folder);
		Assert.Equal(1, PlayerPrefs.GetInt("invertMouseLook"));
		Assert.Empty(Engine.exceptions);

		Tap(KeyCode.Escape);
		Press("CLEAR PROGRESS");
		Press("NO");
		Assert.True(XPlayerPrefs.HasKey("level-completed-levelone"));
		Press("CLEAR PROGRESS");
		Press("YES");
		Assert.False(XPlayerPrefs.HasKey("level-completed-levelone"));
		Assert.False(XPlayerPrefs.HasKey("level-score-levelone"));
		// The campaign reports what is left to Steam, the research is cleared and the menu closes.
		Assert.Equal(0, client.stats["levels_completed"]);
		Assert.Equal(0, client.stats["challenges_completed"]);
		Assert.Equal(0, client.stats["nightmares_completed"]);
		Assert.False(gui.paused);
		Assert.Empty(Engine.exceptions);

		// Signed in through Steam, clearing progress clears the user's data and goes back to the start.
		client.bought[480] = DateTime.UtcNow;
		Social.localUser.Authenticate(ok => { });
		XPlayerPrefs.SetInt("level-completed-levelone", 1);
		Engine.AddScene(0, "_loader", Scenes.Loaded);
		Tap(KeyCode.Escape);
		Press("CLEAR PROGRESS");
		Press("YES");
		Assert.False(XPlayerPrefs.HasKey("level-completed-levelone"));
		Assert.True(Engine.RunUntil(() => Application.loadedLevelName == "_loader", 100));
		Assert.Empty(Engine.exceptions);
	}
}
