// With no Steam client the Steam checks refuse: no interface, no valid Steam, DLC and early-bird objects removed;
// with the test's own client they keep only what it marks bought; and the analytics events that reach Countly.
using System;
using ManagedSteam;
using System.IO;
using UnityEngine;
using Xunit;

public class SteamTests : EngineTest
{
	[Fact]
	public void WithNoClientSteamIsNotValidAndTheDlcAndEarlyBirdObjectsAreRemoved()
	{
		GameObject dlcProp = null, earlyBirdHat = null;
		Engine.BuildScene(() => {
			// With no Steam client started, this manager finds no interface.
			Make("SteamManager").AddComponent<SteamManager>();
			dlcProp = Make("DLC prop");
			// Even objects that ask for NONE are removed when Steam is not valid.
			dlcProp.AddComponent<DLCOnly>().DLCid = SteamManager.DLCid.NONE;
			Make("Prop part", dlcProp.transform);
			earlyBirdHat = Make("Early bird hat");
			earlyBirdHat.AddComponent<EarlyBirdOnly>().purchasedBefore = SteamManager.ReleaseDate.NONE;
		});

		// One frame lets the manager and each object's check run.
		Engine.Step();

		Assert.Null(SteamManager.SteamInterface);
		Assert.False(SteamManager.CheckForValidSteam());
		Assert.False(SteamManager.CheckOffline());
		// Unity's overloaded == reports a destroyed object as null, while Assert.Null checks the
		// plain reference, so these checks use ==.
		Assert.True(SteamManager.instance == null);
		Assert.True(dlcProp == null);
		Assert.True(earlyBirdHat == null);
		Assert.Empty(Engine.exceptions);
	}

	static GameObject DLC(SteamManager.DLCid id)
	{
		GameObject prop = Make("DLC " + id);
		prop.AddComponent<DLCOnly>().DLCid = id;
		return prop;
	}

	static GameObject EarlyBird(SteamManager.ReleaseDate date)
	{
		GameObject hat = Make("Early bird " + date);
		hat.AddComponent<EarlyBirdOnly>().purchasedBefore = date;
		return hat;
	}

	[Fact]
	public void AStartedClientKeepsOnlyTheDlcAndEarlyBirdObjectsItMarksBought()
	{
		// The test's own client, started with a fixed Steam id and user name.
		SteamClient client = SteamClient.Start(76561190000000004, "Tess");
		GameObject dlc = null, earlyBird = null;
		Engine.BuildScene(() => {
			Make("SteamManager").AddComponent<SteamManager>();
			dlc = DLC(SteamManager.DLCid.WGN);
			earlyBird = EarlyBird(SteamManager.ReleaseDate.XMAS2014);
		});
		Engine.Step();
		// Unpaid: the client runs, and nothing is bought.
		Assert.NotNull(SteamManager.SteamInterface);
		// With nothing bought, both objects are removed on that frame.
		Assert.True(dlc == null && earlyBird == null);

		// Bought on the launch day itself: before Christmas, not before the launch.
		client.bought[480] = new DateTime(2014, 9, 13);
		// The DLC is bought after the game, which does not matter for DLCOnly.
		client.bought[(uint)SteamManager.DLCid.WGN] = new DateTime(2015, 1, 5);
		// Made after the purchases are set, so the checks that the next frame runs see them.
		GameObject[] kept = { DLC(SteamManager.DLCid.WGN), EarlyBird(SteamManager.ReleaseDate.XMAS2014) };
		// BetaBacker was never bought; Launch2014 asks for a purchase before the launch day.
		GameObject[] removed = { DLC(SteamManager.DLCid.BetaBacker), EarlyBird(SteamManager.ReleaseDate.Launch2014) };
		Engine.Step();
		Assert.All(kept, go => Assert.True(go != null));
		Assert.All(removed, go => Assert.True(go == null));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnalyticsEventsReachCountlyWithTheLevelAndTheUser()
	{
		Engine.BuildScene(() => {
			Make("LevelManager").AddComponent<LevelManager>().loadingLevelTitle = "Spiral";
			Make("Analytics").AddComponent<Analytics>();
			Make("Countly").AddComponent<Countly>();
		});
		((WebSocialLocalUser)WebSocial.instance.localUser).id = "u42";

		// Countly's events are written to the console, so the output is captured to read them
		// back.
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		// Quitting is what sends the quit event.
		Application.Quit();
		Engine.Step();

		Assert.True(Engine.quitRequested);
		// The event carries the level title from LevelManager and the user id set above.
		Assert.Contains("Countly event 'quit' count 1 sum 0 segmentation {level=Spiral, user=u42}", log.ToString());
	}
}
