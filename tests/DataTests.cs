// The data the game keeps: the server's user record read through JSON into WebSocial, the change log that JSON
// writes and reads back, and XPlayerPrefs on the Steam provider, which keeps working with no cloud.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DataTests : EngineTest
{
	// A login reply as the game data server sends it: numbers bare or quoted, lists, nested objects, a null.
	const string LoginReply = @"{""success"":true,""token"":""t-1"",""user"":{
		""id"":42,""name"":""Tess"",""colour"":""green"",""decal"":""plain"",""forestResource"":""150"",""version"":7,
		""research"":[""turret basic"",""deployable sentry gun""],""encountered"":[""wormling""],""globalEvents"":[],
		""inventory"":{""hat"":""2"",""scarf"":3},""achievements"":[],""achievementsClaimed"":[],
		""consumables"":{""Shield"":""2""},""scores"":{""Level1"":""300""},""completed"":{""Level1"":{""stars"":3}},
		""persistence"":{""base1"":""server copy"",""base2"":""{\""gold\"":5}""},""refererBonuses"":null}}";

	public DataTests()
	{
		Engine.BuildScene(() => {
			Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
			CustomiseManager customise = Make("CustomiseManager").AddComponent<CustomiseManager>();
			customise.spiderColours = new CustomiseManager.SpiderColour[] { new CustomiseManager.SpiderColour { name = "red" }, new CustomiseManager.SpiderColour { name = "green" } };
			customise.spiderDecals = new CustomiseManager.SpiderDecal[] { new CustomiseManager.SpiderDecal { name = "plain" } };
		});
	}

	// The login below would outlive the test in the WebSocial singleton.
	public override void Dispose()
	{
		((WebSocialLocalUser)WebSocial.instance.localUser).authenticated = false;
		base.Dispose();
	}

	[Fact]
	public void TheUserRecordParsesIntoStringsListsAndDictionariesThatWebSocialTakes()
	{
		// A base saved offline, with quotes and a line break in its text, is logged before the login.
		string offlineBase = "{\"turrets\":[\"gun\",\"laser\"],\"note\":\"a \\\"b\\\"\\n\"}";
		WebSocial.instance.LogPersistence("base1", "stale");
		WebSocial.instance.LogPersistence("base1", offlineBase);

		IDictionary<string, object> reply = JSON.ParseJSON(LoginReply);
		IDictionary<string, object> user = reply["user"] as IDictionary<string, object>;
		Assert.Equal("true", reply["success"]);
		Assert.Equal("42", user["id"]);
		Assert.Equal(new List<object> { "turret basic", "deployable sentry gun" }, user["research"]);
		Assert.Equal("3", ((IDictionary<string, object>)user["inventory"])["scarf"]);
		Assert.Null(user["refererBonuses"]);
		Assert.Empty(JSON.ParseJSON("<html>502 Bad Gateway</html>"));

		WebSocial.instance.UpdateLoggedinUser(user);

		Assert.Equal("42", WebSocial.instance.localUser.id);
		Assert.Equal("Tess", XPlayerPrefs.GetString("lastUserName", ""));
		Assert.Equal(150, ResearchResourceManager.instance.resource);
		Assert.Equal(1, XPlayerPrefs.GetInt("research-unlock-deployable sentry gun", 0));
		Assert.Equal(3, WebSocial.instance.GetInventoryCount("scarf"));
		Assert.True(WebSocial.instance.IsSpeciesEncountered("wormling"));
		Assert.Equal(300, WebSocial.instance.GetLevelScore("Level1"));
		Assert.Equal(2, XPlayerPrefs.GetInt("consumables-Shield", 0));
		Assert.Equal("{\"gold\":5}", XPlayerPrefs.GetString("challenge-base2", ""));
		Assert.Equal(offlineBase, XPlayerPrefs.GetString("challenge-base1", ""));
		Assert.Equal("green", CustomiseManager.instance.chosenColour.name);
	}

	[Fact]
	public void XPlayerPrefsOnTheSteamProviderKeepValuesApartByTypeWithNoCloud()
	{
		Assert.IsType<SteamPlayerPrefs>(XPlayerPrefs.provider);
		XPlayerPrefs.SetInt("levels", 3);
		XPlayerPrefs.SetFloat("musicVolume", 0.25f);
		XPlayerPrefs.SetString("name", "tester");
		XPlayerPrefs.SetString("gone", "x");
		XPlayerPrefs.DeleteKey("gone");

		XPlayerPrefs.Save();

		Assert.False(SteamPlayerPrefs.locked);
		Assert.Equal(3, XPlayerPrefs.GetInt("levels", 0));
		Assert.Equal(0.25f, XPlayerPrefs.GetFloat("musicVolume", 1f));
		Assert.Equal("tester", XPlayerPrefs.GetString("name", ""));
		Assert.Equal(7, XPlayerPrefs.GetInt("name", 7));
		Assert.False(XPlayerPrefs.HasKey("gone"));
	}
}
