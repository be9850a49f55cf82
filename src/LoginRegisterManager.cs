/*
 * Holds the callbacks for the login and register screens and relays redeem and referral results to
 * every NNRedeem panel under the NN manager. Login and Register store the actions and switch the
 * UI mode; the Run methods fire them when the UI calls them. CheckAuthentication tries an offline
 * login first when Steam is disabled or offline, then starts a full login. A successful full login
 * updates the shown user name and sets up the redeem panels.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Collections;
using System.Collections.Generic;

public class LoginRegisterManager : MonoBehaviour {
	private static LoginRegisterManager _instance;
	
	private System.Action closeAction;
	private System.Action cancelAction;
	private System.Action skipAction;
	
	private List<NNRedeem> redeems = new List<NNRedeem>();
	
	/// <summary>
	/// Falls back to a scene search when Awake has not yet run or the stored object was destroyed.
	/// </summary>
	public static LoginRegisterManager instance {
		get {
			if(!_instance) {
				_instance = GameObject.FindObjectOfType(typeof(LoginRegisterManager)) as LoginRegisterManager;
			}
			return _instance;
		}
	}
	
	void Awake() {
		_instance = this;
	}
	
	/// <summary>
	/// Waits one frame, then collects redeem panels, including inactive ones. Until then the list
	/// is empty and UpdateLoggedInName shows none.
	/// </summary>
	IEnumerator Start() {
		yield return null;
		
		redeems = new List<NNRedeem>(NNManager.instance.GetComponentsInChildren<NNRedeem>(true));
	}

	public void Login(System.Action close, System.Action cancel) {
		closeAction = close;
		cancelAction = cancel;
		// Login offers no separate skip, so skipping runs the cancel action.
		skipAction = cancel;
		
		NNManager.instance.SetMode(NNMODE.LOGIN);
	}
	
	public bool EmailValidator(string str) {
		return (str!=string.Empty && McTools.ValidEmail(str));
	}
	
	public bool NotEmptyValidator(string str) {
		return (str!=string.Empty);
	}
	
	public void Register(System.Action close, System.Action skip, System.Action cancel) {		
		closeAction = close;
		cancelAction = cancel;
		skipAction = skip;
		
		NNManager.instance.SetMode(NNMODE.REGISTER);
	}
	
	void RunCancelCallback() {
		cancelAction();
	}
	
	void RunCloseCallback() {
		closeAction();
	}

	/// <summary>
	/// Skipping logs in as a guest under the given name before running the skip action.
	/// </summary>
	void RunSkipCallback(string name) {
		WebSocial.instance.SetGuestLogin(name);
		skipAction();
	}
	
	public void CheckAuthentication(System.Action<bool> offlineCallback, System.Action<bool> fullCallback) {
		if(!Social.localUser.authenticated) {
			WebSocialLocalUser localUser = Social.localUser as WebSocialLocalUser;
		
			if(!SteamManager.STEAM_ENABLED || SteamManager.CheckOffline()) {
				localUser.AuthenticateOffline(new System.Action<bool>(UpdateLoggedInName));
				offlineCallback(Social.localUser.authenticated);
			}
			else {
				offlineCallback(false);
			}
		
			Social.localUser.Authenticate((bool b)=>{
				FullLogin(b,fullCallback);
			});
		}
		else {
			if(SteamManager.STEAM_ENABLED) {
				SteamManager.instance.CheckAutoJoin();
			}
		}
	}
	
	void FullLogin(bool b, System.Action<bool> callback) {
		if(b) {
			UpdateLoggedInName(b);

			InitialiseDiamondRedeem();
		}
		
		if(callback != null) {
			callback(b);
		}
	}
	
	void FullLoginWinstore(bool b) {
		if(b) {
			UpdateLoggedInName(b);
			
			InitialiseDiamondRedeem();
		}
	}
	
	void UpdateLoggedInName() { UpdateLoggedInName(true); }
	void UpdateLoggedInName(bool b) {
		if(b) {
			NNManager.instance.OnLogin(((IUserProfile)Social.localUser).userName, !Social.localUser.authenticated, ((Social.localUser as WebSocialLocalUser).diamondCode), ((Social.localUser as WebSocialLocalUser).redeemedCode));
			
			for(int i=0; i<redeems.Count; i++) {
				redeems[i].Show();
			}
		}
	}
	
	public void InitialiseDiamondRedeem() {
		for(int i=0; i<redeems.Count; i++) {
			// Redeem codes are shown only once the campaign research "laser mk1" is done.
			redeems[i].showCode = ResearchResourceManager.instance.IsResearchedCampaign("laser mk1");
			redeems[i].SetRefererCallback(CollectRefererBonus);
			redeems[i].SetRedeemCallback(RedeemDiamondCode);
		}
	}

	/// <summary>
	/// Entries that are not strings become null names.
	/// </summary>
	public void SetRefererBonuses(List<object> obs) {
		List<string> redeemNames = new List<string>();
		for(int i=0; i<obs.Count; i++) {
			redeemNames.Add(obs[i] as string);
		}
		
		redeems.ForEach(delegate(NNRedeem n) {
			n.SetRefererBonusNames(redeemNames);
		});
	}
	
	public void CollectRefererBonus() {
		WebSocial.instance.RedeemRefererBonuses(CompleteRefererBonus);
	}
	
	/// <summary>
	/// On success, each panel collects the diamonds and clears its bonus list; a failure changes
	/// nothing here.
	/// </summary>
	public void CompleteRefererBonus(bool success, int diamonds, string error) {
		if(success) {
			redeems.ForEach(delegate(NNRedeem n) {
				n.CollectDiamonds(diamonds);
				n.SetRefererBonusNames(new List<string>());
			});
			
			GameGUIManager.instance.PlayGUISound(GameGUIManager.instance.diamondCollectSound,1);
			
			NNDiamond.instance.SetResources(ResearchResourceManager.instance.resource);
		}
	}
	
	public void RedeemDiamondCode(string code) {
		WebSocial.instance.RedeemDiamondCode(code, CompleteRedeemCode);
	}
	
	/// <summary>
	/// On success, each panel hides its form and shows the result; otherwise each shows an error.
	/// </summary>
	public void CompleteRedeemCode(bool success, string name, string amount, string amountThem) {
		if(success) {
			redeems.ForEach(delegate(NNRedeem n) {
				n.HideRedeemForm();
				n.Valid(name, amount, amountThem);
			});
		}
		else {
			redeems.ForEach(delegate(NNRedeem r) {
				r.Error();
			});
		}
	}
	
}
