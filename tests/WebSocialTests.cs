// The game data server's jobs through WebSocial's own calls, against the server stand-in (GameDataServer) on
// 127.0.0.1: login, register refused for its key, guest, offline authentication, save sync (a change logged during
// a save kept for the next), logout, the Steam boards (one not found holding up no other, more than ten friends
// shown round the user), and the redeem panels' codes and referral bonus through LoginRegisterManager.
// SteamManager.STEAM_ENABLED stays true: each test starts its own Steam client (unpaid), so the calls that take a
// Steam path meet a SteamManager on that client.
using System;
using ManagedSteam;
using System.Threading;
using UnityEngine;
using Xunit;

public class WebSocialTests : EngineTest
{
	readonly GameDataServer server = new GameDataServer();
	readonly SteamClient client;
	static WebSocial social { get { return WebSocial.instance; } }

	public WebSocialTests()
	{
		client = SteamClient.Start(76561190000000002, "Tess");
		int port = server.Start(0);
		Engine.BuildScene(() =>
		{
			Transform ui = Scenes.UI(true);
			redeems = new NNRedeem[] { Redeem("Title Redeem", ui), Redeem("Store Redeem", ui) };
			// Switched off, as the title's IntroScene has it: the title has its own pause menu.
			GameGUIManager gui = Scenes.Managers();
			gui.enabled = false;
			gui.diamondCollectSound = new AudioClip("diamonds", 0.5f);
			Make("Analytics").AddComponent<Analytics>();
			Make("DialogueManager").AddComponent<DialogueManager>();
			Scenes.Languages(Scenes.Language("English", null, "DIALOGUE: furry worm title default\nMCDROID: Hello [PLAYERNAME]!"));
			Make("WebSocialConfig").AddComponent<WebSocialConfig>().server = "http://127.0.0.1:" + port + "/";
			Make("ResearchResourceManager").AddComponent<ResearchResourceManager>();
			Scenes.Customise();
			Make("GameEventManager").AddComponent<GameEventManager>();
			Make("LoginRegisterManager").AddComponent<LoginRegisterManager>();
			Make("SteamManager").AddComponent<SteamManager>();
		});
		Engine.Step();
	}

	NNRedeem[] redeems;

	/// <summary>A redeem panel under the UI root: its speech bubble with the typed label, the form with the code's
	/// label (what its input shows) and the submit button, and the bonus's collect button.</summary>
	static NNRedeem Redeem(string name, Transform ui)
	{
		NNRedeem redeem = Make(name, ui).AddComponent<NNRedeem>();
		redeem.gameObject.AddComponent<TweenPosition>();
		redeem.DialogueBubble = Make("Bubble", redeem.transform);
		redeem.dialogueTween = redeem.DialogueBubble.AddComponent<TweenScale>();
		redeem.dialogueTween.duration = 0.2f;
		GameObject text = Make("Text", redeem.DialogueBubble.transform);
		redeem.dialogueLabel = text.AddComponent<UILabel>();
		text.AddComponent<NNTypewriterRegen>().charPerSeconds = 100;
		redeem.redeemForm = Make("Form", redeem.transform);
		redeem.redeemCodeText = Make("Code", redeem.redeemForm.transform).AddComponent<UILabel>();
		Scenes.Button("Submit", redeem, "OnSubmitRedeem", redeem.redeemForm.transform);
		redeem.collectButton = Scenes.Button("Collect", redeem, "OnClickCollect");
		return redeem;
	}

	/// <summary>Ticks the engine until every redeem panel has finished typing a text that holds this.</summary>
	void Says(string text)
	{
		Assert.True(Engine.RunUntil(() => Array.TrueForAll(redeems, r => r.dialogueLabel.text.Contains(text) && !r.dialogueLabel.GetComponent<NNTypewriterEffect>()) || !Nap(), 1000),
			"the panel says: " + redeems[0].dialogueLabel.text);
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
		ana.achievements.Add("mutagel");
		ana.achievements.Add("escape");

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
		// The record's achievements are the player's, here and on Steam.
		Assert.True(social.IsAchievementDone("mutagel") && social.IsAchievementDone("escape"));
		Assert.Subset(client.achievements, new System.Collections.Generic.HashSet<string> { "mutagel", "escape" });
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
	public void SteamSignsInOnlyAnOwnerUnderThePersonaNameInOfflineModeWhateverTokenIsSaved()
	{
		server.AddUser("ana@example.com", "secret", "Ana");
		Login("ana@example.com", "secret");
		string token = XPlayerPrefs.GetString("loginToken", "");
		Restart();
		XPlayerPrefs.SetString("loginToken", token);
		XPlayerPrefs.SetString("lastUserName", "Ana");

		// Unpaid, Steam signs nobody in.
		string answer = null;
		bool? offline = null;
		social.Authenticate(User, (ok, e) => answer = e);
		social.AuthenticateOffline(User, ok => offline = ok);
		Assert.Equal("No steam connection found", answer);
		Assert.False(offline);
		Assert.False(User.authenticated);

		// The app id that SteamManager checks.
		client.bought[480] = DateTime.UtcNow;
		social.AuthenticateOffline(User, ok => offline = ok);
		Assert.True(offline);
		Assert.True(User.authenticated && User.offlineMode);
		Assert.Equal("Tess", User.userName);

		// The offline check matches only the Steam id saved last.
		XPlayerPrefs.SetString("lastSteamID", "76561190000000009");
		Assert.False(SteamManager.CheckOffline());
		XPlayerPrefs.SetString("lastSteamID", client.user.AsUInt64.ToString());
		Assert.True(SteamManager.CheckOffline());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ALevelsScoreGoesToItsSteamBoardWhichLoadsInRankOrderAmongFriendsKeepingTheBest()
	{
		SteamClient.Friend kim = client.AddFriend(76561190000000008, "Kim");
		SteamClient.Friend cassandra = client.AddFriend(76561190000000009, "Cassandra");
		client.Upload("forest 1", kim.id, 500, null);
		client.Upload("forest 1", cassandra.id, 200, null);
		// Not a friend: not on the friends' board.
		client.Upload("forest 1", new ManagedSteam.SteamTypes.SteamID(76561190000000010), 900, null);

		social.LogLevelScore("forest 1", 40f, 350);
		// A worse run later does not replace it.
		social.LogLevelScore("forest 1", 60f, 100);
		// The level's sign asks for its board, as SignClick does.
		WebSocialLeaderboard board = social.GetLeaderboard("forest 1");
		bool? loaded = null;
		social.LoadScores(board, ok => loaded = ok);
		Until(() => loaded != null);

		Assert.True(loaded);
		Assert.Equal(new[] { "1-Kim 500", "2-YOU 350", "3-Cassan... 200" }, Array.ConvertAll(board.scores, sc => sc.formattedValue));
		Assert.Equal(2, board.localUserScore.rank);
		Assert.Equal(350, ((WebSocialScore)board.localUserScore).value);

		// A board nobody has posted to is not found: the load fails.
		WebSocialLeaderboard empty = social.GetLeaderboard("forest 2");
		social.LoadScores(empty, ok => loaded = ok);
		Until(() => loaded == false);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ABoardOfMoreThanTenFriendsShowsTheTenAroundTheUser()
	{
		for(int i = 1; i <= 21; i++)
			client.Upload("forest 1", client.AddFriend(76561190000000100 + (ulong)i, "F" + i).id, i * 100, null);
		client.Upload("forest 1", client.user, 1050, null);
		WebSocialLeaderboard board = social.GetLeaderboard("forest 1");
		bool? loaded = null;
		social.LoadScores(board, ok => loaded = ok);
		Until(() => loaded != null);
		Assert.Equal(10, board.scores.Length);
		Assert.Equal("12-YOU 1050", board.scores[4].formattedValue);
	}

	[Fact]
	public void BoardsAskedForTogetherEachLoadEvenWhenOneIsNotFound()
	{
		client.Upload("forest 1", client.user, 350, null);
		client.Upload("forest 3", client.user, 120, null);
		bool? first = null, missing = null, last = null;
		social.LoadScores(social.GetLeaderboard("forest 1"), ok => first = ok);
		social.LoadScores(social.GetLeaderboard("forest 2"), ok => missing = ok);
		social.LoadScores(social.GetLeaderboard("forest 3"), ok => last = ok);
		Until(() => last != null);
		Assert.True(first == true && missing == false && last == true);
	}

	[Fact]
	public void SaveSendsTheLoggedChangesClearsThemAndTheNextLoginBringsThemBack()
	{
		server.AddUser("ana@example.com", "secret", "Ana");
		Login("ana@example.com", "secret");
		// A new species alone is a change to save.
		social.LogSpeciesEncountered("beetle");
		Assert.True(social.UnsavedChanges());
		social.LogResearch("laser mk1");
		// A level whose name holds a space: the game keys its progress without the space.
		social.LogLevelWin("forest 1", 42f, 300);
		social.LogLevelScore("forest 1", 40f, 350);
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
		Assert.Equal(0, social.GetLevelScore("forest 1"));
		Assert.False(ResearchResourceManager.instance.IsResearchedCampaign("laser mk1"));

		Assert.Equal("", Login("ana@example.com", "secret"));
		Assert.True(ResearchResourceManager.instance.IsResearchedCampaign("laser mk1"));
		Assert.Equal(350, social.GetLevelScore("forest 1"));
		Assert.True(LevelManager.IsLevelCompleted("forest 1"));
		Assert.True(social.IsSpeciesEncountered("beetle"));
		Assert.Equal(1, social.GetInventoryCount("hat"));
		Assert.Equal("{\"n\":3}", XPlayerPrefs.GetString("challenge-wave", ""));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AChangeLoggedWhileASaveIsInFlightIsKeptForTheNextSave()
	{
		server.AddUser("ana@example.com", "secret", "Ana");
		Login("ana@example.com", "secret");
		social.LogResearch("laser mk1");
		bool? saved = null;
		social.SaveUpdatesToServer((ok, e) => saved = ok);
		social.LogResearch("laser mk2");
		Until(() => saved != null);
		Assert.True(saved);
		Assert.Equal("laser mk2", XPlayerPrefs.GetString("research-change", ""));
	}

	[Fact]
	public void RedeemingAnotherUsersCodeOnThePanelAddsItsAmountAndItsOwnerCollectsTheBonusOnce()
	{
		GameDataServer.User ana = server.AddUser("ana@example.com", "secret", "Ana");
		server.AddUser("bo@example.com", "pw", "Bo");
		Login("bo@example.com", "pw");
		// As a full login ends: the panels LoginRegisterManager collected get its callbacks.
		LoginRegisterManager.instance.InitialiseDiamondRedeem();
		Assert.All(redeems, r => Assert.False(r.collectButton.activeSelf));

		redeems[0].redeemCodeText.text = "NOSUCHCODE";
		Click(redeems[0].redeemForm.transform.Find("Submit").gameObject);
		Says("Wrong McDiamond Code!");
		Assert.All(redeems, r => Assert.True(r.redeemForm.activeSelf));
		Assert.Equal(0, ResearchResourceManager.instance.resource);

		redeems[1].redeemCodeText.text = ana.diamondCode;
		Click(redeems[1].redeemForm.transform.Find("Submit").gameObject);
		Says("You won 500 McDiamonds and you gifted Ana 250 McDiamonds!");
		Assert.All(redeems, r => Assert.False(r.redeemForm.activeSelf));
		Assert.Equal(500, ResearchResourceManager.instance.resource);
		// Ten seconds on, the panels greet the player again.
		Says("Hello Bo!");

		social.Logout();
		Login("ana@example.com", "secret");
		Says("1 new player redeemed your code: [aaaa00]Bo[-]");
		Assert.All(redeems, r => Assert.True(r.collectButton.activeSelf));
		Click(redeems[0].collectButton);
		Says("Om nom nom, [00aaff]250[-] McDiamonds!");
		Assert.Equal(250, ResearchResourceManager.instance.resource);
		Assert.Equal("250", NNDiamond.instance.diamonds.text);
		Assert.All(redeems, r => Assert.False(r.collectButton.activeSelf));
		Says("Hello Ana!");
		// Collected once: the next login brings no bonus to collect.
		Login("ana@example.com", "secret");
		Assert.All(redeems, r => Assert.False(r.collectButton.activeSelf));
		Assert.Empty(Engine.exceptions);
	}
}
