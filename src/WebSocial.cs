/*
 * Implements Unity's ISocialPlatform as a lazily created singleton that talks to a web server
 * through WWW requests, run as coroutines on a persistent helper GameObject. Achievements, friends
 * and user lookups answer at once with empty results, while leaderboards load either over HTTP or
 * through SteamManager. The rest manages the player account (login, registration, token renewal
 * and an offline fallback) and the player's progress, which is kept in XPlayerPrefs keys. Each
 * progress change is written to its own key and also appended to a newline-separated "-change"
 * log. DoSaveUpdatesToServer posts those logs and trims what was sent, and UpdateLoggedinUser
 * loads the server's snapshot and then replays the still-pending logs over it with
 * ApplyUnsavedChanges.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System;
using System.Collections.Generic;

/// <summary>
/// Keeps only the leaderboard cache, the local user and the server build number in memory;
/// everything else it reads and writes goes through XPlayerPrefs keys, so the key names used here
/// are shared contracts between its methods.
/// </summary>
public class WebSocial : ISocialPlatform {
	private static WebSocial _instance;
	/// <summary>
	/// Created on the first read and reused after that, so every caller shares the same local user,
	/// leaderboard cache and serverBuildNumber.
	/// </summary>
	public static WebSocial instance {
		get {
			if(_instance == null) {
				_instance = new WebSocial();
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Filled from the "version" field of either the /version response or the logged-in user's
	/// data, and compared with the local build in _CheckForUpdates; for example, server 105 against
	/// local 104 reports an update.
	/// </summary>
	internal int serverBuildNumber = 0;
	/// <summary>
	/// Static, and set only from the "patchnotes" field of the /version response, so it stays empty
	/// until a version check succeeds.
	/// </summary>
	public static string patchNotes = string.Empty;
	
	public void Initialise() {
	}
	
	private static WebSocialCoroutineContainer container;
	/// <summary>
	/// This class is not a MonoBehaviour, so its coroutines run on a WebSocialCoroutineContainer
	/// component. An existing one in the scene is reused; otherwise a new GameObject is made and
	/// marked DontDestroyOnLoad so pending requests keep running across scene loads. The component
	/// is cached in the static field after the first lookup.
	/// </summary>
	public Coroutine StartCoroutine(IEnumerator routine) {
		if(container == null) {
			container = UnityEngine.Object.FindObjectOfType(typeof(WebSocialCoroutineContainer)) as WebSocialCoroutineContainer;
			if(container == null) {
				GameObject obj = new GameObject();
				obj.name = "WebSocial Coroutine container";
				GameObject.DontDestroyOnLoad(obj);
				container = obj.AddComponent<WebSocialCoroutineContainer>();
			}
		}
		
		return container.StartCoroutine(routine);
	}
	
	/// <summary>
	/// Cache of leaderboards keyed by name, filled only through GetLeaderboard.
	/// </summary>
	IDictionary <string, WebSocialLeaderboard> boards = new Dictionary<string, WebSocialLeaderboard>();
	
	private ILocalUser _localUser;
	
	/// <summary>
	/// Many methods cast this with "as WebSocialLocalUser" and then write to the result, so the
	/// object must stay a WebSocialLocalUser.
	/// </summary>
	public ILocalUser localUser {
		get {
			if (_localUser == null) {
				_localUser = new WebSocialLocalUser();
			}
			return _localUser;
		}
	}
	
	/// <summary>
	/// Creates a board the first time a name is seen and sets its id to that name, so later calls
	/// get the same object together with its scores and loading flag.
	/// </summary>
	public WebSocialLeaderboard GetLeaderboard(string name) {
		if(!boards.ContainsKey(name)) {
			boards[name] = CreateLeaderboard() as WebSocialLeaderboard;
			boards[name].id = name;
		}
		
		return boards[name];
	}
	
	public IAchievement CreateAchievement() {
		return new WebSocialAchievement();
	}
	
	public ILeaderboard CreateLeaderboard() {
		return new WebSocialLeaderboard();
	}
	
	/// <summary>
	/// These interface members reply through the callback straight away with empty arrays or false;
	/// achievement state is kept in the "achievement-" prefs keys handled further down instead.
	/// </summary>
	public void LoadAchievementDescriptions(Action <IAchievementDescription[]> callback) {
		callback(new IAchievementDescription[] {});
	}
	
	public void ReportProgress(string id, double progress, Action <bool> callback) {
		callback(false);
	}
	
	public void LoadAchievements(Action <IAchievement[]> callback) {
		callback(new IAchievement[] {});
	}
	
	/// <summary>
	/// Returns before the request finishes; the result only arrives later through the callback.
	/// </summary>
	public void ReportScore(long amount, string boardName, Action <bool> callback) {
		Debug.Log("REPORTING A SCORE OF :" + amount);
		StartCoroutine(_SaveScore(amount, boardName, callback));
	}
	
	/// <summary>
	/// Records an analytics event before opening the store page in the system browser.
	/// </summary>
	public void OpenDemoBuyPage() {
		Analytics.instance.Event("demo-click-buy");
		Application.OpenURL("http://buy.game.example/");
	}
	
	/// <summary>
	/// Posts the amount, board name and local user id to "/scores/save". The callback gets true
	/// once the request completes; the response body is not read.
	/// </summary>
	private IEnumerator _SaveScore(long amount, string boardName, Action <bool> callback) {
		if(localUser.id != null) {
			WWWForm form = new WWWForm();
			form.AddField("amount", "" + amount);
			form.AddField("board", boardName);
			form.AddField("userID", localUser.id);
			WWW www = new WWW(WebSocialConfig.instance.server + "/scores/save", form);
			
			yield return www;
			
			callback(true);
		}
	}
	
	/// <summary>
	/// The check runs only when the config's manualUpdate flag is set; when it is not, nothing is
	/// requested and the callback is never invoked.
	/// </summary>
	public void CheckForUpdates(Action <bool> callback) {
		if(WebSocialConfig.instance.manualUpdate) {
			StartCoroutine(_CheckForUpdates(callback));
		}
	}
	
	/// <summary>
	/// Reads a JSON object from "/version". When it has no "version" key, serverBuildNumber keeps
	/// whatever value it had before, for example one set by UpdateLoggedinUser, and that value is
	/// what gets compared.
	/// </summary>
	private IEnumerator _CheckForUpdates(Action <bool> callback) {
		WWW www = new WWW(WebSocialConfig.instance.server + "/version");
		yield return www;
		IDictionary<string, object> response = JSON.ParseJSON(www.text);
		if(response.ContainsKey("version")) {
			// The version arrives as a string and is parsed here; a non-numeric value throws,
			// which ends the coroutine before either callback runs.
			serverBuildNumber = int.Parse(response["version"] as string);
			patchNotes = response["patchnotes"] as string;
		}
		if(serverBuildNumber > WebSocialConfig.instance.buildNumber) {
			callback(true);
		} else {
			callback(false);
		}
	}
	
	/// <summary>
	/// Every LoadScores overload funnels into DoLoadScores and fills in exactly one of its two
	/// callbacks, leaving the other null.
	/// </summary>
	public void LoadScores(ILeaderboard board, Action <IScore[]> callback) {
		DoLoadScores(board, callback, null);
	}
	
	/// <summary>
	/// Uses SteamManager when STEAM_ENABLED is set. Otherwise it runs only when a WebSocialConfig
	/// instance exists; it posts the board id, adds the user id only for an authenticated user, and
	/// hands the request to _LoadScores. The board must be a WebSocialLeaderboard because its
	/// loading flag is set through a cast.
	/// </summary>
	private void DoLoadScores(ILeaderboard board, Action <IScore[]> callback, Action <bool> callback2) {
		if(SteamManager.STEAM_ENABLED) {
			SteamManager.instance.LoadScores(board, board.id, callback, callback2);
		} else {
		if(WebSocialConfig.instance) {
			string server = WebSocialConfig.instance.server;
			WWWForm form = new WWWForm();
			form.AddField("board", board.id);
			if(localUser.authenticated) {
				form.AddField("userID", localUser.id);
			}
			WWW www = new WWW(server + "/scores/load?v=2", form);
			(board as WebSocialLeaderboard).loading = true;
			StartCoroutine(_LoadScores(board, www, callback, callback2));
			}
		}
	}
	
	/// <summary>
	/// The response is plain text with one score per line in six colon-separated fields: rank,
	/// formatted value, board id, user id, value and a flag. Lines with fewer than six fields, such
	/// as a blank last line, are skipped. For example "3:1200 pts:arena:u42:1200:USER_SCORE" gives
	/// rank 3 and value 1200, and because of the flag it also becomes the board's localUserScore.
	/// </summary>
	private IEnumerator _LoadScores(ILeaderboard board, WWW www, Action <IScore[]> callback, Action <bool> callback2) {
		yield return www;
		
		string txt = www.text;
		string[] lines = txt.Split(new char[]{'\n'});
		
		WebSocialLeaderboard webBoard = board as WebSocialLeaderboard;
		webBoard.loading = false;
		
		// A single bad number anywhere ends the whole parse: the error is logged together with the
		// raw text, and the board keeps its previous scores array.
		try {
			List<IScore> scoreList = new List<IScore>();
			for(int i = 0; i < lines.Length; i++) {
				string[] linebits = lines[i].Split(new char[]{':'});
				if(linebits.Length > 5) {
					WebSocialScore webscore = new WebSocialScore();
					webscore.rank = int.Parse(linebits[0]);
					webscore.formattedValue = linebits[1];
					webscore.leaderboardID = linebits[2];
					webscore.userID = linebits[3];
					webscore.value = long.Parse(linebits[4]);
					scoreList.Add(webscore);
					if(linebits[5] == "USER_SCORE") {
						webBoard.localUserScore = webscore;
					}
				}
			}
			// The board's scores are swapped in only after every line has parsed, so callers never
			// see a partial list.
			webBoard.scores = scoreList.ToArray();
		} catch(Exception ex) {
			Debug.LogError("Error loading scores: " + ex + " text: " + txt);
		}
		
		// Both callbacks still run after a failed parse; the first one then receives the board's
		// earlier scores.
		if(callback != null) {
			callback(webBoard.scores);
		}
		if(callback2 != null) {
			callback2(true);
		}
	}
	
	public void LoadScores(string leaderboardId, Action <IScore[]> callback) {
		ILeaderboard board = GetLeaderboard(leaderboardId);
		DoLoadScores(board, callback, null);
	}
	
	public void LoadScores(ILeaderboard board, Action <bool> callback) {
		DoLoadScores(board, null, callback);
	}
	
	public bool GetLoading(ILeaderboard board) {
		return false;
	}
	
	public void LoadUsers(string [] userIDs, Action <IUserProfile[]> callback) {
		callback(new IUserProfile[]{});
	}
	
	/// <summary>
	/// ClearUserData's DeleteAll is the only step here that removes the saved login token, so the
	/// token is dropped only for an authenticated user. Deleting lastUserName means neither
	/// AuthenticateOffline nor the offline branch of AuthenticateToken will later restore this
	/// player from prefs.
	/// </summary>
	public void Logout() {
		if(localUser.authenticated) {
			ClearUserData();
			(localUser as WebSocialLocalUser).authenticated = false;
		}
		XPlayerPrefs.DeleteKey("lastUserName");
		ChatManager.instance.Logout();
	}
	
	/// <summary>
	/// Restores the last session from prefs without contacting the server. A saved token is enough
	/// to mark the user authenticated in offline mode. Without a token, the last name, if any,
	/// becomes a guest login, and the callback is told false.
	/// </summary>
	public void AuthenticateOffline(ILocalUser user, Action <bool> callback) {
		// The SteamManager path passes along only the success flag and drops the message string.
		if(SteamManager.STEAM_ENABLED) {
			SteamManager.instance.AuthenticateSteam(
				delegate(bool b, string str) {
					callback(b);
				});
		} else {
			// A saved token alone is enough to restore the user from prefs. The restored user is
			// the shared localUser, not the user argument, and offlineMode is set so that the
			// redeem and save paths refuse to contact the server.
			string loginToken = XPlayerPrefs.GetString("loginToken", string.Empty);
			if(!string.IsNullOrEmpty(loginToken)) {
				WebSocialLocalUser webUser = localUser as WebSocialLocalUser;
				webUser.diamondCode = XPlayerPrefs.GetString("Friend Diamond Code", string.Empty);
				webUser.redeemedCode = XPlayerPrefs.GetString("Redeemed Diamond Code", string.Empty);
				webUser.authenticated = true;
				webUser.id = XPlayerPrefs.GetString("lastUserID", string.Empty);
				webUser.userName = XPlayerPrefs.GetString("lastUserName", string.Empty);
				webUser.offlineMode = true;
				callback(true);
			} else {
				// With no token, a remembered name is turned into a guest user, but the callback
				// still reports false.
				string username = XPlayerPrefs.GetString("lastUserName", string.Empty);
				if(!string.IsNullOrEmpty(username)) {
					SetGuestLogin(username);
				}
				
				callback(false);
			}
		}
	}
	
	/// <summary>
	/// Wraps the two-argument overload and drops its error message.
	/// </summary>
	public void Authenticate(ILocalUser user, Action <bool> callback) {
		Authenticate (user, 
			delegate(bool b, string s) {
				callback(b);
			}
		);
	}
	
	public static bool guestLogin;
	
	
	/// <summary>
	/// On the non-SteamManager path it stores a random "offlineUserID" once, a whole number from 0
	/// up to 10000 taken from Random.value times 10000. A saved token is renewed in the background;
	/// without one, a "forgetLogin" flag left by a login without remember wipes the local data, and
	/// the callback reports false with an empty message. Unlike the other paths, this one marks the
	/// user argument itself.
	/// </summary>
	public void Authenticate(ILocalUser user, Action <bool, string> callback) {
		if(SteamManager.STEAM_ENABLED) {
			SteamManager.instance.AuthenticateSteam(callback);
		} else {	
			if(!XPlayerPrefs.HasKey("offlineUserID")) {
				XPlayerPrefs.SetInt("offlineUserID", Mathf.FloorToInt(UnityEngine.Random.value * 10000));
			}
			WebSocialLocalUser webUser = user as WebSocialLocalUser;
			if(XPlayerPrefs.HasKey("loginToken")) {
				StartCoroutine(AuthenticateToken(callback));
			} else {
				if(XPlayerPrefs.HasKey("forgetLogin")) {
					ClearUserData();
				}
				webUser.authenticated = false;
				callback(false, string.Empty);
			}
		}
	}
	
	public void ForgotPassword(string email, Action<bool> callback) {
		StartCoroutine(DoForgotPassword(email, callback));
	}
	
	/// <summary>
	/// Posts the email and reports true only when the JSON reply has a "success" key; the reply's
	/// other fields are ignored.
	/// </summary>
	private IEnumerator DoForgotPassword(string email, Action<bool> callback) {
		WWWForm form = new WWWForm();
		form.AddField("email", email);
		WWW www = new WWW(WebSocialConfig.instance.server + "/user/forgot_password_service", form);
		yield return www;
		IDictionary<string, object> response = JSON.ParseJSON(www.text);
		if(response.ContainsKey("success")) {
			callback(true);
		} else {
			callback(false);
		}
	}
	
	public void AuthenticateLogin(string email, string password, bool remember, Action <bool, string> callback) {
		StartCoroutine(DoAuthenticateLogin(email, password, remember, callback));
	}
	
	/// <summary>
	/// Sends the email, password and local build number to "/user/login".
	/// </summary>
	private IEnumerator DoAuthenticateLogin(string email, string password, bool remember, Action <bool, string> callback) {
		WWWForm form = new WWWForm();
		form.AddField("email", email);
		form.AddField("password", password);
		form.AddField("build", "" + WebSocialConfig.instance.buildNumber);
		WWW www = new WWW(WebSocialConfig.instance.server + "/user/login", form);
		yield return www;
		IDictionary<string, object> response = JSON.ParseJSON(www.text);
		if(response.ContainsKey("success")) {
			// Local data is wiped before the new user is loaded. This order matters: DeleteAll
			// would otherwise erase the lastUserName, lastUserID and progress keys that
			// UpdateLoggedinUser is about to write. It also drops the previous player's pending
			// change logs.
			ClearUserData();
			string token = response["token"] as string;
			IDictionary<string, object> userData = response["user"] as IDictionary<string, object>;
						
						UpdateLoggedinUser(userData);
			// Without remember, no token is stored and "forgetLogin" is set, so the next
			// Authenticate call wipes this session's local data.
			if(remember) {
				XPlayerPrefs.SetString("loginToken", token);
				XPlayerPrefs.DeleteKey("forgetLogin");
			} else {
				XPlayerPrefs.SetInt("forgetLogin", 1);
			}
			callback(true, string.Empty);
		} else {
			// The message starts as the transport error, is replaced by the server's "errorNice"
			// when present, falls back to a default when empty, and is replaced by a connection
			// message when the host name could not be resolved.
			string error = www.error;
			if(response.ContainsKey("errorNice")) {
				error = response["errorNice"] as string;
			}
			if(string.IsNullOrEmpty(error)) {
				error = "Incorrect username or password";
			}
			if(error.StartsWith("Could not resolve")) {
				error = "Unable to connect to McDROID servers. Please try again shortly.";
			}
			callback(false, error);
		}
	}
	
	public void AuthenticateRegister (string key, string name, string email, string password, bool newsletter, Action <bool, string> callback) {
		StartCoroutine(DoAuthenticateRegister(key, name, email, password, newsletter, callback));
	}
	
	/// <summary>
	/// Makes an unauthenticated, online user whose id is built from the name, so "Ann" gives
	/// "guest_user_Ann". Saving the name lets AuthenticateOffline restore the same guest on the
	/// next start.
	/// </summary>
	public void SetGuestLogin(string name) {
		
		WebSocialLocalUser webUser = localUser as WebSocialLocalUser;
		webUser.authenticated = false;
		webUser.id = "guest_user_" + name;
		webUser.userName = name;
		webUser.offlineMode = false;
		XPlayerPrefs.SetString("lastUserName", name);
		
	}
	
	/// <summary>
	/// Besides the account fields, it sends the current spider colour, decal and forest resource
	/// count, so what was earned as a guest carries over to the new account. The key field is sent
	/// only when the config requires a key to register.
	/// </summary>
	private IEnumerator DoAuthenticateRegister(string key, string name, string email, string password, bool newsletter, Action <bool, string> callback) {
		WWWForm form = new WWWForm();
		form.AddField("email", email);
		form.AddField("password", password);
		form.AddField("name", name);
		if(WebSocialConfig.instance.requireCDKeyToRegister) {
			form.AddField("key", key);
		}
		form.AddField("newsletter", newsletter ? "1" : "0");
		form.AddField("colour", XPlayerPrefs.GetString("player-spidercolour", string.Empty));
		form.AddField("decal", XPlayerPrefs.GetString("player-spiderdecal", string.Empty));
		form.AddField("forestResource", ResearchResourceManager.instance.resource);
		form.AddField("desertResource", 0);
		form.AddField("volcanoResource", 0);
		WWW www = new WWW(WebSocialConfig.instance.server + "/user/register", form);
		yield return www;
		IDictionary<string, object> response = JSON.ParseJSON(www.text);
		// Unlike login, registration does not call ClearUserData, so pending guest logs survive.
		// UpdateLoggedinUser replays them, and they are then uploaded before the callback runs.
		if(response.ContainsKey("success")) {
			string token = response["token"] as string;
			XPlayerPrefs.SetString("loginToken", token);
			if(WebSocialConfig.instance.requireCDKeyToRegister) {
				XPlayerPrefs.SetString("Product Key", key);
			}
			IDictionary<string, object> userData = response["user"] as IDictionary<string, object>;
						
						UpdateLoggedinUser(userData);
			// The registration reward is added only after the server data is loaded, so the
			// server's resource total does not overwrite it.
			if(WebSocialConfig.instance.registerDiamondReward > 0) {
				ResearchResourceManager.instance.AddResourceCampaign(WebSocialConfig.instance.registerDiamondReward);
			}
			if(UnsavedChanges()) {
				// SaveUpdatesToServer invokes the callback itself once the upload ends, passing
				// along its own success flag and message.
				SaveUpdatesToServer(callback);
			} else {
				//no need to update server
				callback(true, string.Empty);
			}
		} else {
			string error = string.Empty;
			if(response.ContainsKey("errorNice")) {
				error = response["errorNice"] as string;
			}
			callback(false, error);
		}
	}
	/// <summary>
	/// Renews the stored token with a query-string GET to renew_token that also carries the build
	/// number. The loop polls each frame instead of waiting on the request, so a stalled request
	/// ends after about 10 seconds of frame time.
	/// </summary>
	private IEnumerator AuthenticateToken(Action <bool, string> callback) {
		string token = XPlayerPrefs.GetString("loginToken", string.Empty);
		
		WWW www = new WWW(WebSocialConfig.instance.server + "/user/renew_token?token=" + token + "&build=" + WebSocialConfig.instance.buildNumber);
		float timeout = 10;
		// Leaves the loop on completion, on a reported error, or once the accumulated
		// Time.deltaTime uses up the 10-second budget.
		while(www.isDone == false && timeout > 0 && www.error == null) {
			timeout -= Time.deltaTime;
			yield return null;
		}
		
		// A timeout or transport error is treated as having no connection. A remembered user name
		// is enough to continue authenticated in offline mode from the saved id and name, and the
		// callback reports true.
		if(timeout < 0 || (www.error != null && www.error != string.Empty)) {
			Debug.LogError("WWW error on token authentication - offline? " + www.error);
			if(XPlayerPrefs.HasKey("lastUserName")) {
				//offline mode!
				WebSocialLocalUser webUser = localUser as WebSocialLocalUser;
				webUser.authenticated = true;
				webUser.id = XPlayerPrefs.GetString("lastUserID", string.Empty);
				webUser.userName = XPlayerPrefs.GetString("lastUserName", string.Empty);
				webUser.offlineMode = true;
				callback(true, string.Empty);
			} else {
				callback(false, "Could not connect to the server.");
			}
		} else {
			IDictionary<string, object> response = JSON.ParseJSON(www.text);
			
			// The reply carries a fresh token that replaces the stored one. The server snapshot is
			// loaded first, and then any pending logs are uploaded.
			if(response.ContainsKey("success")) {
				WebSocialLocalUser webUser = localUser as WebSocialLocalUser;
				
				webUser.offlineMode = false;
				webUser.authenticated = true;
				token = response["token"] as string;
				IDictionary<string, object> userData = response["user"] as IDictionary<string, object>;
				UpdateLoggedinUser(userData);
				XPlayerPrefs.SetString("loginToken", token);
				
				if(UnsavedChanges()) {
					SaveUpdatesToServer(callback);
				} else {
					//no need to update server
					callback(true, string.Empty);
				}
				
			} else {
				// The server rejected the token, so all local user data, including the token, is
				// wiped; the next Authenticate call therefore takes the no-token path.
				Debug.LogWarning("TOKEN HAS BEEN CLEARED ON SERVER!");
				string error = string.Empty;
				if(response.ContainsKey("errorNice")) {
					error = response["errorNice"] as string;
				}
				ClearUserData();
				callback(false, error);
			}
		}
	}
	
	/// <summary>
	/// Reset is available only through SteamManager; every other case reports false.
	/// </summary>
	public void ResetUserProgress(Action <bool> callback) {
		if(SteamManager.STEAM_ENABLED) {
			SteamManager.instance.ResetUserProgress(callback);
		} else {
			Debug.LogError("This needs to be tested without steam!");
			callback(false);
		}
	}
	
	/// <summary>
	/// Wipes every pref except the listed display, audio and input settings and the resolution.
	/// Each setting is read before DeleteAll and written back after it. Only keys that existed are
	/// snapshotted, so a missing setting stays missing instead of coming back as 0. The in-memory
	/// resource count, temporary research and customisation are reset afterwards to match the
	/// emptied prefs.
	/// </summary>
	public void ClearUserData() {
		string[] basicOptions = new string[] {
			"DamageNumbers", "turretsmute", "fullScreen", "automaticQuality", "vsync", "ssao", "depthOfField", "qualityLevel", "invertMouseLook", "disableGamepad", "invertGamepadLook", "DamageNumbers", "softwareCursor", "FPSCounter", "DisableScreenshake", "PauseInBG", "DisableScreenshake"
		};
		IDictionary <string, int> basicData = new Dictionary<string, int>();
		string[] floatOptions = new string[] {
			"musicVolume", "effectsVolume", "masterVolume", "OutlineStrength", "mouseSensitivity", "gamepadLookSensitivity"
		};
		IDictionary <string, float> floatData = new Dictionary<string, float>();
		string[] stringOptions = new string[] {
			"resolution"
		};
		IDictionary <string, string> stringData = new Dictionary<string, string>();
		
		for(int i = 0; i < basicOptions.Length; i++) {
			if(XPlayerPrefs.HasKey(basicOptions[i])) {
				basicData[basicOptions[i]] = XPlayerPrefs.GetInt(basicOptions[i], 0);
			}
		}
		for(int i = 0; i < floatOptions.Length; i++) {
			if(XPlayerPrefs.HasKey(floatOptions[i])) {
				floatData[floatOptions[i]] = XPlayerPrefs.GetFloat(floatOptions[i], 0f);
			}
		}
		
		for(int i = 0; i < stringOptions.Length; i++) {
			if(XPlayerPrefs.HasKey(stringOptions[i])) {
				stringData[stringOptions[i]] = XPlayerPrefs.GetString(stringOptions[i], string.Empty);
			}
		}
		
		// This also removes the login token, lastUserName, every change log and every progress
		// key.
		XPlayerPrefs.DeleteAll();
		XPlayerPrefs.Save();
		
		for(int i = 0; i < basicOptions.Length; i++) {
			if(basicData.ContainsKey(basicOptions[i])) {
				XPlayerPrefs.SetInt(basicOptions[i], basicData[basicOptions[i]]);
			}
		}
		for(int i = 0; i < floatOptions.Length; i++) {
			if(floatData.ContainsKey(floatOptions[i])) {
				XPlayerPrefs.SetFloat(floatOptions[i], floatData[floatOptions[i]]);
			}
		}
		for(int i = 0; i < stringOptions.Length; i++) {
			if(stringData.ContainsKey(stringOptions[i])) {
				XPlayerPrefs.SetString(stringOptions[i], stringData[stringOptions[i]]);
			}
		}
		XPlayerPrefs.Save();
		ResearchResourceManager.instance.resource = 0;
		ResearchResourceManager.instance.ClearTempResearch();
		CustomiseManager.instance.SetDefaultCustomisation();
	}

	/// <summary>
	/// Loads a server user object into the local user and prefs. The keys id, name, colour, decal
	/// and forestResource, along with every key read with "is" below except inventory, are indexed
	/// directly, so a missing one throws KeyNotFoundException. Numbers arrive as strings and are
	/// parsed with int.Parse.
	/// </summary>
	public void UpdateLoggedinUser(IDictionary<string, object> userData) {
		WebSocialLocalUser webUser = localUser as WebSocialLocalUser;
		
		webUser.authenticated = true;
		webUser.id = userData["id"] as string;
		webUser.userName = userData["name"] as string;
		
		XPlayerPrefs.SetString("lastUserName", userData["name"] as string);
		XPlayerPrefs.SetString("lastUserID", userData["id"] as string);
		
		// An empty or missing key leaves any earlier Product Key in place, for example one stored
		// at registration.
		if(userData.ContainsKey("key") && (userData["key"] as string) != string.Empty) {
			XPlayerPrefs.SetString("Product Key", userData["key"] as string);
		}
		// When the code is empty or missing, the pref is cleared, but the in-memory diamondCode
		// keeps its previous value.
		if(userData.ContainsKey("diamondCode") && (userData["diamondCode"] as string) != string.Empty) {
			string code = userData["diamondCode"] as string;
			XPlayerPrefs.SetString("Friend Diamond Code", code);
			webUser.diamondCode = code;
		} else {
			XPlayerPrefs.SetString("Friend Diamond Code", string.Empty);
		}
		if(userData.ContainsKey("redeemedCode")) {
			string code = userData["redeemedCode"] as string;
			XPlayerPrefs.SetString("Redeemed Diamond Code", code);
			webUser.redeemedCode = code;
		} else {
			XPlayerPrefs.SetString("Redeemed Diamond Code", string.Empty);
		}
		XPlayerPrefs.SetString("player-spidercolour", userData["colour"] as string);
		XPlayerPrefs.SetString("player-spiderdecal", userData["decal"] as string);
		if(userData.ContainsKey("clothing")) {
			XPlayerPrefs.SetString("player-clothing", userData["clothing"] as string);
		}
		
		if(userData.ContainsKey("version")) {
			serverBuildNumber = int.Parse(userData["version"] as string);
		}
		ResearchResourceManager.SetStaticResources(int.Parse(userData["forestResource"] as string));
		// The "is" checks skip values that are null or of another shape, so those sections keep
		// their local values unchanged.
		if(userData["research"] is List<object>) {
			ResearchResourceManager.SetStaticResearch(userData["research"] as List<object>);
		}
		if(userData["encountered"] is List<object>) {
			UpdateLocalEncountered(userData["encountered"] as List<object>);
		}
		if(userData["globalEvents"] is List<object>) {
			UpdateLocalGlobalEvents(userData["globalEvents"] as List<object>);
		}
		if(userData.ContainsKey("inventory") && userData["inventory"] is IDictionary<string, object>) {
			UpdateLocalInventory(userData["inventory"] as IDictionary<string, object>);
		}
		if(userData["achievements"] is List<object>) {
			UpdateLocalAchievements(userData["achievements"] as List<object>);
		}
		if(userData["achievementsClaimed"] is List<object>) {
			UpdateLocalAchievementsClaimed(userData["achievementsClaimed"] as List<object>);
		}
		if(userData["consumables"] is IDictionary<string, object>) {
			ResearchResourceManager.SetStaticConsumables(userData["consumables"] as IDictionary<string, object>);
		}
		if(userData["scores"] is IDictionary<string, object>) {
			SetLevelScores(userData["scores"] as IDictionary<string, object>);
		}
		if(userData["completed"] is IDictionary<string, object>) {
			SetLevelCompleted(userData["completed"] as IDictionary<string, object>);
		}
		if(userData["persistence"] is IDictionary<string, object>) {
			UpdateLocalPersistence(userData["persistence"] as IDictionary<string, object>);
		}
		if(userData["refererBonuses"] is List<object>) {
			LoginRegisterManager.instance.SetRefererBonuses(userData["refererBonuses"] as List<object>);
		}
		
		
		// Must run after the server values are written: it replays the pending local logs on top
		// of them, so progress made offline or not yet uploaded is not lost to the older server
		// snapshot.
		ApplyUnsavedChanges();
		
		// Runs last so the customisation is read from the colour, decal and clothing prefs written
		// above.
		CustomiseManager.instance.LoadCustomisation();
	}

	public void RedeemRefererBonuses(Action <bool, int, string> callback) {
		StartCoroutine(DoRedeemRefererBonuses(callback));
	}
	
	/// <summary>
	/// Refused in offline mode. Otherwise it posts the stored token, and on success the server's
	/// amount is parsed, added through AddResourceCampaign and saved at once.
	/// </summary>
	private IEnumerator DoRedeemRefererBonuses(Action <bool, int, string> callback) {
		if((localUser as WebSocialLocalUser).offlineMode) {
			callback(false, 0, string.Empty);
			yield break;
		}
		
		string token = XPlayerPrefs.GetString("loginToken", string.Empty);
		
			WWWForm form = new WWWForm();
		form.AddField("token", token);
		
		WWW www = new WWW(WebSocialConfig.instance.server + "user/collect_referer_bonuses", form);
		
		yield return www;
		
		// The try covers the parse and the callbacks, so a malformed reply, such as a non-numeric
		// amount, is logged and reported as false with 0.
		try {
			IDictionary<string, object> response = JSON.ParseJSON(www.text);
			
			if(response.ContainsKey("success")) {
				int diamonds = int.Parse(response["amount"] as string);
				ResearchResourceManager.instance.AddResourceCampaign(diamonds);
				XPlayerPrefs.Save();
				callback(true, diamonds, string.Empty);
			} else {
				string error = string.Empty;
				if(response.ContainsKey("errorNice")) {
				error = response["errorNice"] as string;
			}
				callback(false, 0, error);
			}
		} catch(Exception ex) {
			Debug.LogError("error saving: " + ex);
			callback(false, 0, string.Empty);
		}
	}
	
	public void RedeemDiamondCode(string code, Action <bool, string, string, string> callback) {
		StartCoroutine(DoRedeemDiamondCode(code, callback));
	}
	
	/// <summary>
	/// The callback receives success, then the name, amount and amountThem strings taken from the
	/// reply. The amount is added through AddResource, not AddResourceCampaign as referer bonuses
	/// are.
	/// </summary>
	private IEnumerator DoRedeemDiamondCode(string code, Action <bool, string, string, string> callback) {
		string token = XPlayerPrefs.GetString("loginToken", string.Empty);
		if((localUser as WebSocialLocalUser).offlineMode) {
			callback(false, string.Empty, string.Empty, string.Empty);
			yield break;
		}
		WWWForm form = new WWWForm();
		form.AddField("token", token);
		form.AddField("code", code);
		
		WWW www = new WWW(WebSocialConfig.instance.server + "user/redeem_diamonds", form);
		yield return www;
		try {
			IDictionary<string, object> response = JSON.ParseJSON(www.text);
			if(response.ContainsKey("success")) {
				ResearchResourceManager.instance.AddResource(int.Parse(response["amount"] as string));
				XPlayerPrefs.Save();
				callback(true, response["name"] as string, response["amount"] as string, response["amountThem"] as string);
			} else {
				callback(false, string.Empty, string.Empty, string.Empty);
			}
		} catch(Exception ex) {
			Debug.LogError("error redeeming: " + ex);
			callback(false, string.Empty, string.Empty, string.Empty);
		}
	}

	/// <summary>
	/// Replays every pending change log locally without logging it again, so replaying never
	/// lengthens the logs. Each log is split on newline and empty records are skipped. A consumable
	/// record "name:change:time:note" adds change; a resource record "amount,0,0:time:note" adds
	/// the first number, so "25,0,0:..." adds 25; a score record "name:time:score" sets the level
	/// score from its third field.
	/// </summary>
	private void ApplyUnsavedChanges() {
		string researchChange = XPlayerPrefs.GetString("research-change", string.Empty);
		string consumableChange = XPlayerPrefs.GetString("consumable-change", string.Empty);
		string resourceChange = XPlayerPrefs.GetString("resource-change", string.Empty);
		string scoreChange = XPlayerPrefs.GetString("score-change", string.Empty);
		string levelChange = XPlayerPrefs.GetString("level-change", string.Empty);
		string persistenceChange = XPlayerPrefs.GetString("persistence-change", string.Empty);
		string encounterChange = XPlayerPrefs.GetString("encounter-change", string.Empty);
		string globalEventsChange = XPlayerPrefs.GetString("globalEvents-change", string.Empty);
		string achievementChange = XPlayerPrefs.GetString("achievement-change", string.Empty);
		string achievementClaimedChange = XPlayerPrefs.GetString("achievementclaimed-change", string.Empty);
		string inventoryChange = XPlayerPrefs.GetString("inventory-change", string.Empty);
		
		string[] records;
		
		records = researchChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				ResearchResourceManager.AddStaticResearch(records[i]);
			}
		}
		records = consumableChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				// The timestamp and note can contain further colons, but only the first two fields
				// are read, so extra fields are harmless.
				string[] bits = records[i].Split(":"[0]);
				ResearchResourceManager.AddStaticConsumable(bits[0], int.Parse(bits[1]));
			}
		}
		records = resourceChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				string[] bits = records[i].Split(":"[0]);
				string[] resBits = bits[0].Split(","[0]);
				
				ResearchResourceManager.AddStaticResources(int.Parse(resBits[0]));
			}
		}
		records = scoreChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				string[] bits = records[i].Split(":"[0]);
				SetLevelScore(bits[0], int.Parse(bits[2]));
			}
		}
		records = levelChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				SetLevelCompleted(records[i]);
			}
		}
		records = encounterChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				SetSpeciesEncountered(records[i]);
			}
		}
		records = globalEventsChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				SetGlobalEvent(records[i]);
			}
		}
		records = achievementChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				SetAchievementDone(records[i]);
			}
		}
		records = achievementClaimedChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				SetAchievementClaimed(records[i]);
			}
		}
		records = inventoryChange.Split("\n"[0]);
		for(int i = 0; i < records.Length; i++) {
			if(records[i] != string.Empty) {
				AddInventory(records[i]);
			}
		}
		
		// These appearance keys hold the latest value, not a log; a non-empty value overrides what
		// the server sent.
		string spiderColourChange = XPlayerPrefs.GetString("spidercolour-change", string.Empty);
		string spiderDecalChange = XPlayerPrefs.GetString("spiderdecal-change", string.Empty);
		if(spiderColourChange != string.Empty) {
			XPlayerPrefs.SetString("player-spidercolour", spiderColourChange);
		}
		if(spiderDecalChange != string.Empty) {
			XPlayerPrefs.SetString("player-spiderdecal", spiderDecalChange);
		}
		
		string clothingChange = XPlayerPrefs.GetString("player-clothing-change", string.Empty);
		if(clothingChange != string.Empty) {
			XPlayerPrefs.SetString("player-clothing", clothingChange);
		}
	
		// The persistence log is a JSON object keyed by challenge rather than a list of lines, so
		// it is parsed instead of split.
		UpdateLocalPersistence(JSON.ParseJSON(persistenceChange));
	}
	
	/// <summary>
	/// Server counts arrive as strings; a value that does not parse sets the count to 0. The counts
	/// replace the local ones, and any pending inventory log then adds one per record on top of
	/// them.
	/// </summary>
	public void UpdateLocalInventory(IDictionary<string, object> inventory) {
		foreach(KeyValuePair<string, object> kv in inventory) {
			int count = 0;
			int.TryParse(kv.Value as string, out count);
			SetInventory(kv.Key, count);
		}
	}
	
					public void UpdateLocalEncountered(List<object> encountered) {
		foreach(object ob in encountered) {
			string entry = ob as string;
			SetSpeciesEncountered(entry);
		}
	}
	
					public void UpdateLocalGlobalEvents(List<object> events) {
		foreach(object ob in events) {
			string entry = ob as string;
			SetGlobalEvent(entry);
		}
	}
	
	/// <summary>
	/// SetAchievementDone is called with remote left at true, so with STEAM_ENABLED every
	/// achievement loaded from the server is also awarded through SteamManager.
	/// </summary>
	public void UpdateLocalAchievements(List<object> achievements) {
		foreach(object ob in achievements) {
			string entry = ob as string;
			SetAchievementDone(entry);
		}
	}
	
	public void UpdateLocalAchievementsClaimed(List<object> achievements) {
		foreach(object ob in achievements) {
			string entry = ob as string;
			SetAchievementClaimed(entry);
		}
	}
	
	/// <summary>
	/// Each value is stored as a string under "challenge-" plus its key, replacing any earlier
	/// value.
	/// </summary>
	public void UpdateLocalPersistence(IDictionary<string, object> persistence) {
		foreach(KeyValuePair<string, object> kv in persistence) {
			XPlayerPrefs.SetString("challenge-" + kv.Key, kv.Value as string);
		}
	}
	
	/// <summary>
	/// Uploads only for an authenticated user who is not in offline mode; every other case reports
	/// false with an empty message.
	/// </summary>
	public void SaveUpdatesToServer(Action <bool, string> callback) {
		if(!localUser.authenticated) {
			callback(false, string.Empty);
		} else if((localUser as WebSocialLocalUser).offlineMode) {
			callback(false, string.Empty);
		} else {
			StartCoroutine(DoSaveUpdatesToServer(callback));
		}
	}
	
	/// <summary>
	/// Every log is read once before the request, and those exact strings are used later to trim
	/// the logs, so anything logged while the upload is in flight stays for the next save. The full
	/// current resource total is sent along with the logs.
	/// </summary>
	private IEnumerator DoSaveUpdatesToServer(Action <bool, string> callback) {
		Debug.Log("ACTUALLY SAVING");
		string token = XPlayerPrefs.GetString("loginToken", string.Empty);
		string researchChange = XPlayerPrefs.GetString("research-change", string.Empty);
		string consumableChange = XPlayerPrefs.GetString("consumable-change", string.Empty);
		string resourceChange = XPlayerPrefs.GetString("resource-change", string.Empty);
		string scoreChange = XPlayerPrefs.GetString("score-change", string.Empty);
		string levelChange = XPlayerPrefs.GetString("level-change", string.Empty);
		string persistenceChange = XPlayerPrefs.GetString("persistence-change", string.Empty);
		string encounterChange = XPlayerPrefs.GetString("encounter-change", string.Empty);
		string globalEventsChange = XPlayerPrefs.GetString("globalEvents-change", string.Empty);
		string achievementChange = XPlayerPrefs.GetString("achievement-change", string.Empty);
		string achievementClaimedChange = XPlayerPrefs.GetString("achievementclaimed-change", string.Empty);
		string inventoryChange = XPlayerPrefs.GetString("inventory-change", string.Empty);
		
		string clothingChange = XPlayerPrefs.GetString("player-clothing-change", string.Empty);
		string colourChange = XPlayerPrefs.GetString("spidercolour-change", string.Empty);
		string decalChange = XPlayerPrefs.GetString("spiderdecal-change", string.Empty);
		
		// A pending appearance change is sent and also copied into the current key; with no change
		// pending, the current value is sent instead.
		if(colourChange == string.Empty) {
			colourChange = XPlayerPrefs.GetString("player-spidercolour", string.Empty);
		} else {
			XPlayerPrefs.SetString("player-spidercolour", colourChange);
		}
		if(decalChange == string.Empty) {
			decalChange = XPlayerPrefs.GetString("player-spiderdecal", string.Empty);
		} else {
			XPlayerPrefs.SetString("player-spiderdecal", decalChange);
		}
		if(clothingChange == string.Empty) {
			clothingChange = XPlayerPrefs.GetString("player-clothing", string.Empty);
		} else {
			XPlayerPrefs.SetString("player-clothing", clothingChange);
		}
		
		WWWForm form = new WWWForm();
		form.AddField("token", token);
		form.AddField("forestResource", ResearchResourceManager.instance.resource);
		form.AddField("desertResource", 0);
		form.AddField("volcanoResource", 0);
		form.AddField("colour", colourChange);
		form.AddField("decal", decalChange);
		form.AddField("clothing", clothingChange);
		
		form.AddField("researchChange", researchChange);
		form.AddField("consumableChange", consumableChange);
		form.AddField("resourceChange", resourceChange);
		form.AddField("scoreChange", scoreChange);
		form.AddField("levelChange", levelChange);
		form.AddField("persistenceChange", persistenceChange);
		form.AddField("encounterChange", encounterChange);
		form.AddField("globalEventsChange", globalEventsChange);
		form.AddField("achievementChange", achievementChange);
		form.AddField("achievementClaimedChange", achievementClaimedChange);
		form.AddField("inventoryChange", inventoryChange);
		
		WWW www = new WWW(WebSocialConfig.instance.server + "user/save", form);
		
		yield return www;
		try {
			IDictionary<string, object> response = JSON.ParseJSON(www.text);
			if(response.ContainsKey("success")) {
				
				// On success, the date of the last cloud save is stored as a short date string.
				string dateKey = "cloud saved";
				
				DateTime now = DateTime.Now;
				XPlayerPrefs.SetString(dateKey, now.ToShortDateString());
				
				//clear the changes that were sent
				ClearSavedChange("encounter-change", encounterChange);
				ClearSavedChange("globalEvents-change", globalEventsChange);
				ClearSavedChange("achievement-change", achievementChange);
				ClearSavedChange("achievementclaimed-change", achievementClaimedChange);
				// This log is never sent, so it is dropped outright instead of being trimmed.
				XPlayerPrefs.DeleteKey("specialisation-change");
				ClearSavedChange("research-change", researchChange);
				ClearSavedChange("consumable-change", consumableChange);
				ClearSavedChange("resource-change", resourceChange);
				ClearSavedChange("score-change", scoreChange);
				ClearSavedChange("level-change", levelChange);
				ClearSavedChange("persistence-change", persistenceChange);
				// For appearance, the sent value may be the current setting rather than the change
				// key's contents; the change key is then removed only if it still holds exactly
				// that value.
				ClearSavedChange("spidercolour-change", colourChange);
				ClearSavedChange("spiderdecal-change", decalChange);
				ClearSavedChange("inventory-change", inventoryChange);
				ClearSavedChange("player-clothing-change", clothingChange);
				XPlayerPrefs.Save();
				callback(true, string.Empty);
			} else {
				string error = string.Empty;
				if(response.ContainsKey("errorNice")) {
					error = response["errorNice"] as string;
				}
				// On failure, all logs are left as they were, so the next save sends them again.
				Debug.LogError("error saving: " + error + "\n" + www.text);
				callback(false, error);
			}
		} catch(Exception ex) {
			Debug.LogError("error saving: " + ex + "\n" + www.text);
			callback(false, string.Empty);
		}
	}
	
	/// <summary>
	/// Drops what a save sent from a change log. Records added while the save was in flight stay
	/// for the next save.
	/// </summary>
	private void ClearSavedChange(string key, string sent) {
		string now = XPlayerPrefs.GetString(key, string.Empty);
		if(now == sent) {
			XPlayerPrefs.DeleteKey(key);
		} else if(sent != string.Empty && now.StartsWith(sent + "\n")) {
			// Example: sent "a\nb" and now "a\nb\nc" gives Substring(4), which leaves "c". If the
			// log was rewritten in between, for example by ClearUserData, neither branch matches
			// and the key is left alone.
			XPlayerPrefs.SetString(key, now.Substring(sent.Length + 1));
		}
	}
	
	/// <summary>
	/// A log key counts as soon as it exists, even if it holds an empty string.
	/// </summary>
	public bool UnsavedChanges() {
		bool result = XPlayerPrefs.HasKey("globalEvents-change")
			|| XPlayerPrefs.HasKey("encounter-change")
			|| XPlayerPrefs.HasKey("research-change")
				|| XPlayerPrefs.HasKey("achievement-change")
				|| XPlayerPrefs.HasKey("achievementclaimed-change")
			|| XPlayerPrefs.HasKey("specialisation-change")
				|| XPlayerPrefs.HasKey("consumable-change")
				|| XPlayerPrefs.HasKey("resource-change")
				|| XPlayerPrefs.HasKey("score-change")
				|| XPlayerPrefs.HasKey("level-change")
				|| XPlayerPrefs.HasKey("persistence-change")
				|| XPlayerPrefs.HasKey("spidercolour-change")
				|| XPlayerPrefs.HasKey("spiderdecal-change")
				|| XPlayerPrefs.HasKey("player-clothing-change")
				|| XPlayerPrefs.HasKey("inventory-change");
		return result;
	}
	
	public void LoadFriends(ILocalUser user, Action <bool> callback) {
		callback(false);
	}
	
	public void ShowAchievementsUI() {
	}
	
	public void ShowLeaderboardUI() {
	}
	
	/// <summary>
	/// Server scores overwrite local ones even when lower; ApplyUnsavedChanges then puts back any
	/// better score that is still pending.
	/// </summary>
	private void SetLevelScores(IDictionary<string, object> scoreData) {
		foreach(KeyValuePair<string, object> kv in scoreData) {
			SetLevelScore(kv.Key, int.Parse(kv.Value as string));
		}
	}
	
	/// <summary>
	/// Only the keys are used; the values are ignored.
	/// </summary>
	private void SetLevelCompleted(IDictionary<string, object> scoreData) {
		foreach(KeyValuePair<string, object> kv in scoreData) {
			SetLevelCompleted(kv.Key);
		}
	}
	
	public int GetTotalStars() {
		return CampaignMap.instance.GetTotalStars();
	}
	
	/// <summary>
	/// The spent-star count is kept only in prefs and never sent to the server, so ClearUserData
	/// resets it to none.
	/// </summary>
	public int GetSpentStars() {
		return XPlayerPrefs.GetInt("stars-spent", 0);
	}
	
	/// <summary>
	/// A negative amount lowers the spent total.
	/// </summary>
	public void SpendStars(int amount) {
		XPlayerPrefs.SetInt("stars-spent", 
			XPlayerPrefs.GetInt("stars-spent", 0) + amount		
		);
	}
	
	public void ClearSpentStars() {
		XPlayerPrefs.SetInt("stars-spent", 0);
	}
	
	public int GetInventoryCount(string str) {
		return XPlayerPrefs.GetInt("inventory-" + str, 0);
	}
	
	/// <summary>
	/// Shows the append pattern every Log method shares: a newline goes in only when the log
	/// already exists, so the first record has no leading separator. Each call adds one record, so
	/// three calls for "x" give "x\nx\nx", which replays as three increments. The count is then
	/// incremented locally.
	/// </summary>
	public void LogAddInventory(string str) {
		string inventoryChange = string.Empty;
		if(XPlayerPrefs.HasKey("inventory-change")) {
			inventoryChange = XPlayerPrefs.GetString("inventory-change", string.Empty);
			inventoryChange += "\n";
		}
		inventoryChange += str;
		XPlayerPrefs.SetString("inventory-change", inventoryChange);
		AddInventory(str);
	}
	
	private void SetInventory(string str, int count) {
		XPlayerPrefs.SetInt("inventory-" + str, count);
	}
	
	/// <summary>
	/// Increments instead of setting, which is why each inventory log record stands for exactly one
	/// item.
	/// </summary>
	private void AddInventory(string str) {
		XPlayerPrefs.SetInt("inventory-" + str, XPlayerPrefs.GetInt("inventory-" + str, 0) + 1);
	}
	
	public bool IsSpeciesEncountered(string str) {
		return XPlayerPrefs.HasKey("encountered-" + str);
	}
	
	/// <summary>
	/// Logs a species only the first time; later calls find the flag set and neither log nor write
	/// again.
	/// </summary>
	public void LogSpeciesEncountered(string str) {
		if(XPlayerPrefs.GetInt("encountered-" + str, 0) < 1) {
			string encountersChange = string.Empty;
			if(XPlayerPrefs.HasKey("encounter-change")) {
				encountersChange = XPlayerPrefs.GetString("encounter-change", string.Empty);
				encountersChange += "\n";
			}
			encountersChange += str;
			XPlayerPrefs.SetString("encounter-change", encountersChange);
			SetSpeciesEncountered(str);
		}
	}
	
	/// <summary>
	/// Writes the flag without logging; used for replay and server loads so the logs do not grow.
	/// </summary>
	private void SetSpeciesEncountered(string str) {
		XPlayerPrefs.SetInt("encountered-" + str, 1);
	}
	
	public bool GetGlobalEvent(string str) {
		return XPlayerPrefs.HasKey("globalEvent-" + str);
	}
	
	public void LogGlobalEvent(string str) {
		if(XPlayerPrefs.GetInt("globalEvent-" + str, 0) < 1) {
			string globalEventChange = string.Empty;
			if(XPlayerPrefs.HasKey("globalEvents-change")) {
				globalEventChange = XPlayerPrefs.GetString("globalEvents-change", string.Empty);
				globalEventChange += "\n";
			}
			globalEventChange += str;
			XPlayerPrefs.SetString("globalEvents-change", globalEventChange);
			SetGlobalEvent(str);
		}
	}
	
	public void SetGlobalEvent(string str) {
		XPlayerPrefs.SetInt("globalEvent-" + str, 1);
	}
	
	/// <summary>
	/// Nodule state has its own "micronodule-change" log, kept like the others by LogNoduleHealed.
	/// </summary>
	public bool IsNoduleHealed(string str) {
		return XPlayerPrefs.GetInt("healed-planet-micro-nodule-" + str, 0) > 0;
	}
	
	/// <summary>
	/// The flag is written before the log entry, and only once, so repeated calls add nothing.
	/// </summary>
	public void LogNoduleHealed(string str) {
		if(XPlayerPrefs.GetInt("healed-planet-micro-nodule-" + str, 0) < 1) {
			XPlayerPrefs.SetInt("healed-planet-micro-nodule-" + str, 1);
			string noduleChange = string.Empty;
			if(XPlayerPrefs.HasKey("micronodule-change")) {
				noduleChange = XPlayerPrefs.GetString("micronodule-change", string.Empty);
				noduleChange += "\n";
			}
			noduleChange += str;
			XPlayerPrefs.SetString("micronodule-change", noduleChange);
		}
	}
	
	/// <summary>
	/// With STEAM_ENABLED and steamCheck, both the local key and SteamManager must report the
	/// achievement complete.
	/// </summary>
	public bool IsAchievementDone(string str, bool steamCheck = true) {
		if(SteamManager.STEAM_ENABLED && steamCheck) {
			return XPlayerPrefs.HasKey("achievement-" + str) && SteamManager.instance.IsAchievementComplete(str) ;
		} else {
			return XPlayerPrefs.HasKey("achievement-" + str);
		}
	}
	
	public bool IsAchievementClaimed(string str) {
		return XPlayerPrefs.HasKey("achievementclaimed-" + str);
	}
	
	public void LogAchievement(string str, bool doSteamCheck = true) {
		//need this because we may log an achievement local to the player even
		//though its not steam achievement complete eg complete a steam achievement
		//as guest then log in as user, now the steam achievement is complete 
		//but our local check returns true so we dont reget the achievement, too bad!!
		//therefore we have can optionally prevent this
		
		bool steamNotCompleted = false;
		
		if(doSteamCheck && SteamManager.STEAM_ENABLED) {
			steamNotCompleted = !SteamManager.instance.IsAchievementComplete(str);
		}
		
		// Logs when there is no local flag, or when SteamManager reports the achievement
		// incomplete; for example, a local flag with SteamManager reporting incomplete gets logged
		// and awarded again. The achievement is awarded through SteamManager only when
		// doSteamCheck is true, and prefs are saved at once.
		if(XPlayerPrefs.GetInt("achievement-" + str, 0) < 1 || steamNotCompleted) {
			string achievementChange = string.Empty;
			if(XPlayerPrefs.HasKey("achievement-change")) {
				achievementChange = XPlayerPrefs.GetString("achievement-change", string.Empty);
				achievementChange += "\n";
			}
			achievementChange += str;
			XPlayerPrefs.SetString("achievement-change", achievementChange);
			
			SetAchievementDone(str, doSteamCheck);
			XPlayerPrefs.Save();
		}
	}
	
	/// <summary>
	/// Each claim is logged only once; later calls see the flag and do nothing.
	/// </summary>
	public void LogAchievementClaimed(string str) {
		if(XPlayerPrefs.GetInt("achievementclaimed-" + str, 0) < 1) {
			string achievementClaimedChange = string.Empty;
			if(XPlayerPrefs.HasKey("achievementclaimed-change")) {
				achievementClaimedChange = XPlayerPrefs.GetString("achievementclaimed-change", string.Empty);
				achievementClaimedChange += "\n";
			}
			achievementClaimedChange += str;
			XPlayerPrefs.SetString("achievementclaimed-change", achievementClaimedChange);
			
			SetAchievementClaimed(str);
		}
	}

	private void SetAchievementDone(string str, bool remote = true) {
		XPlayerPrefs.SetInt("achievement-" + str, 1);
		if(remote && SteamManager.STEAM_ENABLED) {
			SteamManager.instance.AwardAchievement(str);
		}
	}
	
	private void SetAchievementClaimed(string str) {
		XPlayerPrefs.SetInt("achievementclaimed-" + str, 1);
	}

	/// <summary>
	/// Level keys drop spaces, so "Level 1" is stored under "level-score-Level1", and "Level 1" and
	/// "Level1" share one key.
	/// </summary>
	private void SetLevelScore(string level, int score) {
		XPlayerPrefs.SetInt("level-score-" + level.Replace(" ", string.Empty), score);
	}
	
	private void SetLevelCompleted(string level) {
		XPlayerPrefs.SetInt("level-completed-" + level.Replace(" ", string.Empty), 1);
	}

	public int GetLevelScore(string level) {
		return XPlayerPrefs.GetInt("level-score-" + level.Replace(" ", string.Empty), 0);
	}

	/// <summary>
	/// The log is a JSON object, so a later call with the same key replaces the earlier value, and
	/// only the latest state of each challenge is uploaded. The json argument is stored as a string
	/// value, not as nested JSON.
	/// </summary>
	public void LogPersistence(string key, string json) {
		IDictionary<string, object> data = new Dictionary <string,object>();
		if(XPlayerPrefs.HasKey("persistence-change")) {
			string ch = XPlayerPrefs.GetString("persistence-change", string.Empty);
			data = JSON.ParseJSON(ch);
		}
		data[key] = json;
		string str = JSON.Encode(data);
		XPlayerPrefs.SetString("persistence-change", str);
	}

	/// <summary>
	/// Only the first win of a level is added to the level log; the score is always passed on to
	/// LogLevelScore.
	/// </summary>
	public void LogLevelWin(string name, float timeTaken, int score) {
		string key = "level-completed-" + name.Replace(" ", string.Empty);
		if(!XPlayerPrefs.HasKey(key)) {
			XPlayerPrefs.SetInt(key, 1);
			string levelChange = string.Empty;
			if(XPlayerPrefs.HasKey("level-change")) {
				levelChange = XPlayerPrefs.GetString("level-change", string.Empty);
				levelChange += "\n";
			}
			levelChange += name;
			XPlayerPrefs.SetString("level-change", levelChange);
		}
		LogLevelScore(name, timeTaken, score);
	}
	
	/// <summary>
	/// Only a better score is stored and logged; for example, with 800 stored, a score of 950
	/// writes 950 and appends "name:timeTaken:950". With STEAM_ENABLED, every score, including
	/// lower ones, is sent to the SteamManager leaderboard.
	/// </summary>
	public void LogLevelScore(string name, float timeTaken, int score) {
		string key = "level-score-" + name.Replace(" ", string.Empty);
		int prev = 0;
		if(XPlayerPrefs.HasKey(key)) {
			prev = XPlayerPrefs.GetInt(key, 0);
		}
		if(score > prev) {
			XPlayerPrefs.SetInt(key, score);
			string scoreChange = string.Empty;
			if(XPlayerPrefs.HasKey("score-change")) {
				scoreChange = XPlayerPrefs.GetString("score-change", string.Empty);
				scoreChange += "\n";
			}
			// The raw name is recorded, spaces included; replaying it strips them for the key, as
			// above.
			scoreChange += name + ":" + timeTaken + ":" + score;
			XPlayerPrefs.SetString("score-change", scoreChange);
		}
		
		if(SteamManager.STEAM_ENABLED && SteamManager.instance) {
			SteamManager.instance.SaveLeaderboardScore(name, score);
		}
	}

	/// <summary>
	/// Only appends to the log; the resource total itself is not changed here. A record of -30
	/// looks like "-30,0,0:time:note" and subtracts 30 when replayed.
	/// </summary>
	public void LogResourceChange(int amount, string explanation) {
		string resourceChange = string.Empty;
		if(XPlayerPrefs.HasKey("resource-change")) {
			resourceChange = XPlayerPrefs.GetString("resource-change", string.Empty);
			resourceChange += "\n";
		}
		resourceChange += amount + ",0,0:" + DateTime.Now + ":" + explanation;
		XPlayerPrefs.SetString("resource-change", resourceChange);
	}
	
	/// <summary>
	/// Only logs the change; replay adds change to the named consumable, and only the name and
	/// change fields are read.
	/// </summary>
	public void LogConsumableChange(Consumable c, int change, string explanation) {
		string consumableChange = string.Empty;
		if(XPlayerPrefs.HasKey("consumable-change")) {
			consumableChange = XPlayerPrefs.GetString("consumable-change", string.Empty);
			consumableChange += "\n";
		}
		consumableChange += c.name + ":" + change + ":" + DateTime.Now + ":" + explanation;
		XPlayerPrefs.SetString("consumable-change", consumableChange);
	}

	/// <summary>
	/// Appends the research name without checking for duplicates; on replay each record goes to
	/// AddStaticResearch.
	/// </summary>
	public void LogResearch(string name) {
		string researchChange = string.Empty;
		if(XPlayerPrefs.HasKey("research-change")) {
			researchChange = XPlayerPrefs.GetString("research-change", string.Empty);
			researchChange += "\n";
		}
		researchChange += name;
		
		XPlayerPrefs.SetString("research-change", researchChange);
	}
}
