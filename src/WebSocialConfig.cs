/*
 * Holds inspector settings for the web social layer and keeps one persistent instance of them
 * across scene loads.
 */
using UnityEngine;
using System;
using UnityEngine.SocialPlatforms;
using System.Security.Cryptography;

public class WebSocialCoroutineContainer : MonoBehaviour {
	
}

public class WebSocialConfig : MonoBehaviour {
	
	[Comment("Game data server, where logins and saving etc. happens")]
	public string server;
	
	[Comment("Server where updates are downloaded from")]
	public string downloadServer = "http://download.game.example/";
    
    [Comment("Network build number, used for auto-update and checking on co-op. If less than version set on http://game.example/admin/version will force an update.")]
    public int buildNumber = 1;
	
	[Comment("Where to get the downloads from - DIRECT will download from the download server. DESURA will redirect the user to desura")]
	public DownloadSource downloadSource = DownloadSource.DIRECT;

	[Comment("Tick for a demo build")]
	public bool isDemo;
	[Comment("Allow login/register in demo")]
	public bool registerInDemo;
	
	[Comment("If set to true, will show the download a new version stuff when out of date.")]
    public bool manualUpdate = true;
	
	[Comment("Register form will ask for CD key if this is ticked.")]
	public bool requireCDKeyToRegister = true;
	[Comment("Registering gets this many diamonds.")]
	public int registerDiamondReward = 50;
	
	[Comment("Editor option to always play the tutorials in levels.")]
	public bool alwaysPlayTutorials = true;

	[Comment("Make the call for backup buttons not work")]
	public bool disableCallForBackup;
	
	/// <summary>
	/// Set by the first Awake in play mode; stays null outside play.
	/// </summary>
	public static WebSocialConfig instance;
	
	/// <summary>
	/// In play mode the first instance becomes the shared one, survives scene changes and
	/// initialises WebSocial; a later one destroys its own object, so scene copies don't replace
	/// the settings already in use.
	/// </summary>
	public void Awake(){
		if (Application.isPlaying) {
			if (instance){
				Destroy(gameObject);
			}else{
				instance = this;
				// DontDestroyOnLoad applies only to root objects, so the object is detached from
				// any parent first.
				transform.parent = null;
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
				// The suffix marks the kept copy in the hierarchy.
				name += "(Persistent)";
				WebSocial.instance.Initialise();
			}
		}
	}

	public enum DownloadSource{
		DIRECT,
		DESURA,
	}

}
