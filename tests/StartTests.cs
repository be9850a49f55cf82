// Start and boot: the start's own scenes run to the Steam ownership check, which refuses, and the game quits.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class StartTests : EngineTest
{
	[Fact]
	public void BootShowsLogoLoadsTitleRefusesSteamAndQuitsTenSecondsLater()
	{
		List<NNMODE> modes = new List<NNMODE>();
		float errorShownAt = -1f;
		// Records each mode the boot reports, in order; errorShownAt keeps only the time of the
		// first STEAM_ERROR, so a repeat of that mode does not move it.
		Host.Boot.Start(m => { modes.Add(m); if (m == NNMODE.STEAM_ERROR && errorShownAt < 0f) errorShownAt = Time.time; });

		Host.Boot.RunUntilQuit(5000);

		Assert.True(Engine.quitRequested);
		Assert.Equal(NNMODE.LOGO_INTRO, modes[0]);
		Assert.Contains(NNMODE.STEAM_ERROR, modes);
		Assert.DoesNotContain(NNMODE.TITLE, modes);
		Assert.Equal(Host.Boot.introLevelName, Application.loadedLevelName);
		Assert.Null(SteamManager.SteamInterface);
		// The quit comes about ten seconds after the error first shows; the range leaves room for
		// the step of the last frames.
		Assert.InRange(Time.time - errorShownAt, 9.9f, 10.5f);
	}

	[Fact]
	public void LoaderTakesTheSavedResolutionOrElseTheFirstLargeEnoughMode()
	{
		// The last mode is saved as width x height @ refresh rate, the form the loader reads back,
		// e.g. 1600x900@60.
		Resolution saved = Screen.resolutions[Screen.resolutions.Length - 1];
		PlayerPrefs.SetString("resolution", saved.width + "x" + saved.height + "@" + saved.refreshRate);
		Host.Boot.Start(null);
		Engine.Step();
		Assert.Equal(saved.width, Screen.width);
		Assert.Equal(saved.height, Screen.height);

		Engine.Reset();
		// A saved value that matches no mode makes the loader fall back to the first mode of at
		// least 1200 by 700.
		PlayerPrefs.SetString("resolution", "1x1@1");
		Host.Boot.Start(null);
		Engine.Step();
		Resolution expected = System.Array.Find(Screen.resolutions, r => r.width >= 1200 && r.height >= 700);
		Assert.Equal(expected.width, Screen.width);
		Assert.Equal(expected.height, GameGUIManager.currentResolution.height);
	}
}
