// Job 21, pause menu and settings: GameGUIManager's OnGUI menus driven by their buttons and sliders.
using UnityEngine;
using Xunit;

public class SettingsTests : EngineTest
{
	[Fact]
	public void PauseMenuChangesDisplayAndControlPrefsAndClearsProgressOnlyOnYes()
	{
		XPlayerPrefs.SetInt("level-completed-levelone", 1);
		XPlayerPrefs.SetInt("level-score-levelone", 40);
		GameGUIManager gui = Scenes.Load();
		Tap(KeyCode.Escape);
		Assert.True(gui.paused);

		Press("DISPLAY OPTIONS");
		Press("1280x720@60Hz");
		Press("1600x900@60Hz");
		Press("APPLY");
		Assert.Equal(1600, Screen.width);
		Press("CONFIRM");
		Assert.Equal("1600x900@60", PlayerPrefs.GetString("resolution"));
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
		Assert.Equal(0.25f, PlayerPrefs.GetFloat("musicVolume"));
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
		// The campaign then reports its stats to SteamManager, which is gone with no Steam client: clearing the
		// research and closing the menu never run (behind the ownership check).
		System.Exception e = Assert.Single(Engine.exceptions);
		Assert.IsType<System.NullReferenceException>(e);
		Assert.Equal("Initialise", e.TargetSite.Name);
		Assert.True(gui.paused);
	}
}
