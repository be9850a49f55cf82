// NNManager switching the UI panels by their showModes, and the prefs that the game keeps.
using UnityEngine;
using Xunit;

/// <summary>
/// Checks that NNManager shows and hides UI panels as its mode changes, and that
/// StandardPlayerPrefs keeps saved values. The two panel tests build the boot UI container to get
/// the manager and panel singletons, then run the engine for a second after each change before
/// checking which panel roots are active.
/// </summary>
public class PanelTests : EngineTest
{
	[Fact]
	public void SetModeShowsThePanelsOfThatModeAndBackReturnsToTheLastOne()
	{
		Object.Instantiate(Host.Boot.UIContainer());
		NNManager manager = NNManager.instance;

		manager.SetMode(NNMODE.TITLE);
		Engine.RunFor(1f);
		Assert.True(NNTitle.instance.root.activeSelf);

		manager.SetMode("steam_error");
		Engine.RunFor(1f);
		Assert.False(NNTitle.instance.root.activeSelf);
		Assert.True(Find<NNSteamError>() != null);

		manager.SetMode("NO SUCH MODE");
		// An unknown mode name is ignored, so the mode stays STEAM_ERROR.
		Assert.Equal(NNMODE.STEAM_ERROR, manager.mode);

		// Back returns to TITLE, the mode shown before steam_error.
		manager.Back();
		Engine.RunFor(1f);
		Assert.Equal(NNMODE.TITLE, manager.mode);
		Assert.True(NNTitle.instance.root.activeSelf);
	}

	[Fact]
	public void AShownSettingsButtonIsDeactivatedWhenAModeWithoutItHidesIt()
	{
		Object.Instantiate(Host.Boot.UIContainer());
		GameObject root = NNSettingsButton.instance.root;
		// Shown as the level select shows it.
		NNSettingsButton.instance.Show();
		Engine.RunFor(1f);
		Assert.True(root.activeSelf);

		NNManager.instance.SetMode(NNMODE.TITLE);
		Engine.RunFor(1f);
		Assert.False(root.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void StandardPlayerPrefsKeepAValueAcrossAReloadFromTheFile()
	{
		StandardPlayerPrefs prefs = new StandardPlayerPrefs();
		prefs.SetInt("levels", 3);
		prefs.SetString("name", "tester");
		prefs.Save();

		// Values read after switching the folder must come from the save, and an absent key gives
		// its default, here 7.
		PlayerPrefs.UseFolder(folder);
		Assert.Equal(3, prefs.GetInt("levels", 0));
		Assert.Equal("tester", prefs.GetString("name", ""));
		Assert.Equal(7, prefs.GetInt("missing", 7));
	}
}
