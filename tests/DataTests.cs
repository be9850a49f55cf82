// The data the game keeps: the server's user record as JSON parses it, the change log that JSON writes and reads
// back, and XPlayerPrefs on the Steam provider, in memory with no cloud and in the cloud file of the test's own
// Steam client.
using System.Collections.Generic;
using ManagedSteam;
using UnityEngine;
using Xunit;

public class DataTests : EngineTest
{
	// A login reply as the game data server's record: numbers bare or quoted, lists, nested objects, a null.
	const string LoginReply = @"{""success"":true,""token"":""t-1"",""user"":{
		""id"":42,""name"":""Tess"",""forestResource"":""150"",""research"":[""turret basic"",""laser""],""globalEvents"":[],
		""inventory"":{""hat"":""2"",""scarf"":3},""completed"":{""Level1"":{""stars"":3}},""refererBonuses"":null}}";

	[Fact]
	public void TheUserRecordParsesToStringsListsAndDictionariesAndTheChangeLogRoundTrips()
	{
		IDictionary<string, object> reply = JSON.ParseJSON(LoginReply);
		IDictionary<string, object> user = reply["user"] as IDictionary<string, object>;
		Assert.Equal("true", reply["success"]);
		Assert.Equal("42", user["id"]);
		Assert.Equal(new List<object> { "turret basic", "laser" }, user["research"]);
		Assert.Empty((List<object>)user["globalEvents"]);
		Assert.Equal("3", ((IDictionary<string, object>)user["inventory"])["scarf"]);
		Assert.Equal("3", ((IDictionary<string, object>)((IDictionary<string, object>)user["completed"])["Level1"])["stars"]);
		Assert.Null(user["refererBonuses"]);
		Assert.Empty(JSON.ParseJSON("<html>502 Bad Gateway</html>"));

		// LogPersistence reads its log back with ParseJSON and writes it again with Encode: a saved base with
		// quotes and a line break in its text comes back whole, the later entry for a key replacing the earlier.
		string savedBase = "{\"turrets\":[\"gun\",\"laser\"],\"note\":\"a \\\"b\\\"\\n\"}";
		WebSocial.instance.LogPersistence("base1", "stale");
		WebSocial.instance.LogPersistence("base2", "x");
		WebSocial.instance.LogPersistence("base1", savedBase);

		IDictionary<string, object> log = JSON.ParseJSON(XPlayerPrefs.GetString("persistence-change", ""));
		Assert.Equal(2, log.Count);
		Assert.Equal(savedBase, log["base1"]);
		Assert.Equal("x", log["base2"]);
	}

	static void SetPrefs()
	{
		XPlayerPrefs.SetInt("levels", 3);
		XPlayerPrefs.SetFloat("musicVolume", 0.25f);
		XPlayerPrefs.SetString("name", "tester");
		XPlayerPrefs.SetString("gone", "x");
		XPlayerPrefs.DeleteKey("gone");
	}

	static void AssertPrefs()
	{
		Assert.Equal(3, XPlayerPrefs.GetInt("levels", 0));
		Assert.Equal(0.25f, XPlayerPrefs.GetFloat("musicVolume", 1f));
		Assert.Equal("tester", XPlayerPrefs.GetString("name", ""));
		Assert.Equal(7, XPlayerPrefs.GetInt("name", 7));
		Assert.False(XPlayerPrefs.HasKey("gone"));
	}

	[Fact]
	public void XPlayerPrefsOnTheSteamProviderKeepValuesApartByTypeInMemoryAndThroughTheCloudFile()
	{
		Assert.IsType<SteamPlayerPrefs>(XPlayerPrefs.provider);
		SetPrefs();
		XPlayerPrefs.Save();
		Assert.False(SteamPlayerPrefs.locked);
		AssertPrefs();
		// With no client there is no cloud: the game started again has none of them.
		Restart();
		Assert.False(XPlayerPrefs.HasKey("levels"));

		// With a client, quitting the game writes them to the cloud file and ends the game's Steam.
		SteamClient client = SteamClient.Start(76561190000000011, "Tess");
		Engine.BuildScene(() => Make("SteamManager").AddComponent<SteamManager>());
		SetPrefs();
		Application.Quit();
		Assert.True(Engine.quitRequested);
		Assert.True(client.cloud.ContainsKey(SteamPlayerPrefs.FILENAME));
		Assert.Null(client.steam);

		// The game started again reads them back from the cloud.
		Engine.Reset();
		Restart();
		Engine.BuildScene(() => Make("SteamManager").AddComponent<SteamManager>());
		AssertPrefs();
		Assert.Empty(Engine.exceptions);
	}
}
