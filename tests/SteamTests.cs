// With no Steam client the Steam checks refuse: no interface, no valid Steam, DLC and early-bird objects removed;
// and the analytics events that reach Countly.
using System;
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
			Make("SteamManager").AddComponent<SteamManager>();
			dlcProp = Make("DLC prop");
			dlcProp.AddComponent<DLCOnly>().DLCid = SteamManager.DLCid.NONE;
			Make("Prop part", dlcProp.transform);
			earlyBirdHat = Make("Early bird hat");
			earlyBirdHat.AddComponent<EarlyBirdOnly>().purchasedBefore = SteamManager.ReleaseDate.NONE;
		});

		Engine.Step();

		Assert.Null(SteamManager.SteamInterface);
		Assert.False(SteamManager.CheckForValidSteam());
		Assert.False(SteamManager.CheckOffline());
		Assert.True(SteamManager.instance == null);
		Assert.True(dlcProp == null);
		Assert.True(earlyBirdHat == null);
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

		StringWriter log = new StringWriter();
		Console.SetOut(log);
		Application.Quit();
		Engine.Step();

		Assert.True(Engine.quitRequested);
		Assert.Contains("Countly event 'quit' count 1 sum 0 segmentation {level=Spiral, user=u42}", log.ToString());
	}
}
