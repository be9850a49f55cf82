// The game data server's jobs through WebSocial's own calls, against the server stand-in (GameDataServer) on
// 127.0.0.1: login, register refused for its key, guest, offline authentication, save sync, logout and redeem.
// SteamManager.STEAM_ENABLED stays true and no Steam client runs, so the calls that take a Steam path meet a
// SteamManager that found no client.
using System;
using System.Threading;
using UnityEngine;
using Xunit;

public class WebSocialTests : EngineTest
{
	readonly GameDataServer server = new GameDataServer();
	static WebSocial social { get { return WebSocial.instance; } }

	public WebSocialTests()
	{
		int port = server.Start(0);
		Engine.BuildScene(() =>
		{
			Scenes.UI(true);
			Make("WebSocialConfig").AddComponent<WebSocialConfig>().server = "http://127.0.0.1:" + port + "/";
			Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
			Scenes.Customise();
			Make("GameEventManager").AddComponent<GameEventManager>();
			Make("LoginRegisterManager").AddComponent<LoginRegisterManager>();
			Make("SteamManager").AddComponent<SteamManager>();
		});
		Engine.Step();
	}

	public override void Dispose()
	{
		server.Stop();
		base.Dispose();
	}

	WebSocialLocalUser User { get { return (WebSocialLocalUser)social.localUser; } }

	/// <summary>Ticks the engine until the request's callback has come (WWW answers in the background).</summary>
	static void Until(Func<bool> done)
	{
		Assert.True(Engine.RunUntil(() => done() || !Nap(), 10000), "no answer from the data server");
	}

	static bool Nap()
	{
		Thread.Sleep(1);
		return true;
	}

	string Login(string email, string password)
	{
		string error = null;
		social.AuthenticateLogin(email, password, true, (ok, e) => error = ok ? "" : e);
		Until(() => error != null);
		return error;
	}

	[Fact]
	public void LoginFillsTheLocalUserFromTheStoredRecordAndAWrongPasswordIsRefused()
	{
		GameDataServer.User ana = server.AddUser("ana@example.com", "secret", "Ana");
		ana.forestResource = 120;
		ana.research.Add("laser mk1");
		ana.scores["forest1"] = 900;

		Assert.Equal("Incorrect email or password.", Login("ana@example.com", "wrong"));
		Assert.False(User.authenticated);

		Assert.Equal("", Login("ana@example.com", "secret"));
		Assert.True(User.authenticated);
		Assert.Equal("Ana", User.userName);
		Assert.Equal(ana.id, User.id);
		Assert.Equal(ana.diamondCode, User.diamondCode);
		Assert.Equal(120, ResearchResourceManager.instance.resource);
		Assert.True(ResearchResourceManager.instance.IsResearchedCampaign("laser mk1"));
		Assert.Equal(900, social.GetLevelScore("forest1"));
		Assert.NotEqual("", XPlayerPrefs.GetString("loginToken", ""));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void RegisterIsRefusedForItsKeyAndTheGuestKeepsProgressUnsaved()
	{
		Assert.True(WebSocialConfig.instance.requireCDKeyToRegister);
		string error = null;
		social.AuthenticateRegister("AAAA-BBBB-CCCC", "Bo", "bo@example.com", "pw", false, (ok, e) => error = ok ? "" : e);
		Until(() => error != null);
		Assert.Equal("The CD key could not be validated.", error);
		Assert.Equal("Incorrect email or password.", Login("bo@example.com", "pw"));

		social.SetGuestLogin("Bo");
		Assert.Equal("guest_user_Bo", User.id);
		Assert.False(User.authenticated);
		social.LogResearch("laser mk1");
		bool? saved = null;
		social.SaveUpdatesToServer((ok, e) => saved = ok);
		Assert.False(saved);
		Assert.True(social.UnsavedChanges());
	}

	[Fact]
	public void OfflineAuthenticationTakesTheSteamPathAndNeverUsesTheSavedToken()
	{
		server.AddUser("ana@example.com", "secret", "Ana");
		Login("ana@example.com", "secret");
		string token = XPlayerPrefs.GetString("loginToken", "");
		Assert.NotEqual("", token);
		Restart();
		XPlayerPrefs.SetString("loginToken", token);
		XPlayerPrefs.SetString("lastUserName", "Ana");

		// With no Steam client the SteamManager destroyed itself, and the Steam path meets no SteamManager.instance.
		Assert.Null(SteamManager.instance);
		bool? answer = null;
		Assert.Throws<NullReferenceException>(() => social.AuthenticateOffline(User, ok => answer = ok));
		Assert.Throws<NullReferenceException>(() => User.Authenticate(ok => answer = ok));
		Assert.Null(answer);
		Assert.False(User.authenticated);
		Assert.False(User.offlineMode);
	}

	[Fact]
	public void SaveSendsTheLoggedChangesClearsThemAndTheNextLoginBringsThemBack()
	{
		server.AddUser("ana@example.com", "secret", "Ana");
		Login("ana@example.com", "secret");
		social.LogResearch("laser mk1");
		social.LogLevelWin("forest1", 42f, 300);
		social.LogLevelScore("forest1", 40f, 350);
		social.LogSpeciesEncountered("beetle");
		social.LogAddInventory("hat");
		social.LogPersistence("wave", "{\"n\":3}");

		bool? saved = null;
		social.SaveUpdatesToServer((ok, e) => saved = ok);
		Until(() => saved != null);
		Assert.True(saved);
		Assert.False(social.UnsavedChanges());

		social.Logout();
		Assert.False(User.authenticated);
		Assert.False(XPlayerPrefs.HasKey("lastUserName"));
		Assert.Equal(0, social.GetLevelScore("forest1"));
		Assert.False(ResearchResourceManager.instance.IsResearchedCampaign("laser mk1"));

		Assert.Equal("", Login("ana@example.com", "secret"));
		Assert.True(ResearchResourceManager.instance.IsResearchedCampaign("laser mk1"));
		Assert.Equal(350, social.GetLevelScore("forest1"));
		Assert.Equal(1, XPlayerPrefs.GetInt("level-completed-forest1", 0));
		Assert.True(social.IsSpeciesEncountered("beetle"));
		Assert.Equal(1, social.GetInventoryCount("hat"));
		Assert.Equal("{\"n\":3}", XPlayerPrefs.GetString("challenge-wave", ""));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void RedeemingAnotherUsersCodeAddsItsAmountAndItsOwnerCollectsTheBonus()
	{
		GameDataServer.User ana = server.AddUser("ana@example.com", "secret", "Ana");
		server.AddUser("bo@example.com", "pw", "Bo");
		Login("bo@example.com", "pw");

		bool? redeemed = null;
		string name = null, amount = null;
		social.RedeemDiamondCode("NOSUCHCODE", (ok, n, a, them) => redeemed = ok);
		Until(() => redeemed != null);
		Assert.False(redeemed);
		redeemed = null;
		social.RedeemDiamondCode(ana.diamondCode, (ok, n, a, them) => { redeemed = ok; name = n; amount = a; });
		Until(() => redeemed != null);
		Assert.True(redeemed);
		Assert.Equal("Ana", name);
		Assert.Equal("50", amount);
		Assert.Equal(50, ResearchResourceManager.instance.resource);

		social.Logout();
		Login("ana@example.com", "secret");
		int? collected = null;
		social.RedeemRefererBonuses((ok, diamonds, e) => collected = ok ? diamonds : -1);
		Until(() => collected != null);
		Assert.Equal(50, collected);
		Assert.Equal(50, ResearchResourceManager.instance.resource);
		collected = null;
		social.RedeemRefererBonuses((ok, diamonds, e) => collected = ok ? diamonds : -1);
		Until(() => collected != null);
		Assert.Equal(-1, collected);
	}
}
