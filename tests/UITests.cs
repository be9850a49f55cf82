// The NGUI panels driven as the UI camera drives them: title buttons that reach IntroScene.OnClick, and a chat
// line typed into the chat's UIInput and submitted with Enter.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class UITests : EngineTest
{
	static Animation Clips(GameObject go, params string[] names)
	{
		Animation anim = go.AddComponent<Animation>();
		foreach (string n in names) anim.AddClip(new AnimationClip(n, 0.25f), n);
		return anim;
	}

	// The chat panel under the UI root, wired as its prefab is, with the ChatManager that listens to it.
	static NNChat ChatPanel(Transform uiRoot)
	{
		NNChat chat = Make("NNChat", uiRoot).AddComponent<NNChat>();
		chat.root = Make("Chat Panel", chat.transform);
		chat.anim = Clips(chat.root, "chat show", "chat slide", "chat only");
		chat.show = chat.anim.GetClip("chat show");
		chat.coopSlide = chat.anim.GetClip("chat slide");
		chat.chatOnlyClip = chat.anim.GetClip("chat only");
		chat.OPENButton = Make("Open", chat.root.transform);
		chat.CLOSEButton = Make("Close", chat.root.transform);
		chat.OPENCHATButton = Make("Open chat", chat.root.transform);
		chat.COOPButton = Make("Coop", chat.root.transform);
		chat.playersList = Make("Players", chat.root.transform);
		chat.checkBoxLock = Make("Lock", chat.playersList.transform).AddComponent<UICheckbox>();
		chat.players = new List<NNPlayer>();
		NNPlayer local = chat.localPlayer = Make("Local player", chat.playersList.transform).AddComponent<NNPlayer>();
		local.crown = Make("Crown", local.transform);
		local.root = Make("Slot", local.transform);
		local.activatedClip = Clips(local.root, "activated").GetClip("activated");
		chat.tabListParent = Make("Tabs", chat.root.transform).AddComponent<UIGrid>();
		chat.ingameTab = Make("Ingame tab", chat.tabListParent.transform).AddComponent<NNIRCTab>();
		chat.ingameTab.bm = chat.ingameTab.gameObject.AddComponent<UIButtonMessage>();
		chat.textListParent = Make("Texts", chat.root.transform);
		chat.chatTextList = Make("Ingame text", chat.textListParent.transform).AddComponent<UITextList>();
		chat.chatTextList.textLabel = chat.chatTextList.gameObject.AddComponent<UILabel>();
		chat.ingameHoverChat = Make("Hover chat", chat.transform).AddComponent<NNCopyMessage>();
		chat.ingameHoverChat.gameObject.AddComponent<UILabel>();
		chat.ingameHoverChat.transparencyTween = chat.ingameHoverChat.gameObject.AddComponent<TweenAlpha>();
		GameObject field = Make("Chat input", chat.root.transform);
		field.AddComponent<UIInput>().eventReceiver = chat.gameObject;
		chat.chatInput = field.AddComponent<ChatInput>();
		Make("ChatManager").AddComponent<ChatManager>();
		return chat;
	}

	static GameObject Button(string name, GameObject target, string functionName)
	{
		GameObject go = Make(name, NNTitle.instance.root.transform);
		UIButtonMessage message = go.AddComponent<UIButtonMessage>();
		message.target = target;
		message.functionName = functionName;
		return go;
	}

	static void PressEnter()
	{
		Input.SetKey(KeyCode.Return, true);
		Engine.Step();
		Input.SetKey(KeyCode.Return, false);
		Engine.Step();
	}

	[Fact]
	public void TitleButtonsReachIntroSceneAndTheSteamErrorStillEndsTheGame()
	{
		XPlayerPrefs.SetString("lastUserName", "Tess");
		SetCameraFX.SetBlur(false); // a static that outlives the scenes
		Engine.BuildScene(() => {
			GameObject ui = Object.Instantiate(Host.Boot.UIContainer()) as GameObject;
			ChatPanel(ui.transform);
			Host.Boot.TitleScene();
		});
		Engine.Step();
		Assert.Equal(NNMODE.STEAM_ERROR, NNManager.instance.mode);
		// The refusal keeps the title hidden, and hidden buttons take no clicks; the panel is shown as it
		// would be past the check. The check itself is left as it is and still ends the game below.
		NNTitle.instance.Show();

		Click(Button("Log out", NNTitle.instance.gameObject, "OnClickLogout"));
		Click(Button("Log in", NNTitle.instance.gameObject, "OnClickLogin"));
		Engine.RunFor(1f);

		Assert.False(XPlayerPrefs.HasKey("lastUserName"));
		Assert.True(SetCameraFX.blurEffect);
		Assert.Equal(NNMODE.STEAM_ERROR, NNManager.instance.mode);
		Assert.Empty(Engine.exceptions);
		Engine.RunFor(10f);
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void ALineTypedInTheChatIsSubmittedWithEnterAndTheFieldIsClearedForTheNext()
	{
		NNChat chat = null;
		Engine.BuildScene(() => {
			chat = ChatPanel(Make("UI Root").transform);
			Make("NetworkManager").AddComponent<PhotonView>().gameObject.AddComponent<NetworkManager>();
		});
		Social.Active = WebSocial.instance;
		((WebSocialLocalUser)WebSocial.instance.localUser).userName = "Tess";
		Engine.Step();
		ChatManager.instance.ShowChatUI();
		Engine.RunFor(0.5f);
		int sent = NetworkManager.chatMessages.Count;

		PressEnter();
		UIInput field = chat.chatInput.GetComponent<UIInput>();
		Assert.True(field.selected);
		field.text = "hello";
		PressEnter();
		PressEnter(); // an empty line, which ChatManager does not send

		Assert.Equal("Tess: hello", chat.chatTextList.textLabel.text);
		Assert.Equal("", field.text);
		Assert.True(field.selected);
		Assert.Equal(sent + 1, NetworkManager.chatMessages.Count);
		Assert.Equal("hello", NetworkManager.chatMessages[sent].message);
		Assert.Empty(Engine.exceptions);
	}
}
