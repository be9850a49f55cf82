/*
 * Bridges the game to the NNChat widget. One persistent instance is kept across scene loads. It
 * registers for NNChat's outgoing message and lock callbacks, fills the chat roster from Photon's
 * player list, and adds sent messages to the local log before forwarding them through
 * NetworkManager. Received messages are added to the same log.
 */
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    public static ChatManager instance;

    void Awake()
    {
        // The play-mode check leaves the singleton alone in edit mode. A second live copy destroys
        // itself, and the first is unparented because DontDestroyOnLoad applies only to root
        // objects.
        if (Application.isPlaying)
        { 
            if (instance != null)
            {
                Destroy(gameObject);
            }
            else
            {
                instance = this;
                transform.parent = null;
                DontDestroyOnLoad(gameObject);
            }
        }
    }

	// Use this for initialization
	void Start () 
	{
        NNChat.instance.chatDelegate += SendChatMessage;
        NNChat.instance.lockDelegate += SetLock;
	}

	public void SetInGame (bool b) 
	{
	    NNChat.instance.chatOnly = b;
	}

	public void ShowChatUI() 
	{
        NNChat.instance.SetCoop(true);
	    NNChat.instance.Reset();

	    UpdatePlayers();
	}

	public  void Logout()
	{
        NNManager.instance.OnLogout();
	}
	
	public void UpdatePlayers()
	{
	    if (Player.me && WebSocial.instance.localUser != null)
	    {
            NNChat.instance.UpdateLocalPlayer(((UnityEngine.SocialPlatforms.IUserProfile)WebSocial.instance.localUser).userName, Player.me.skinColour, NetworkManager.isMaster);
	    }
	    // index counts only remote players, so roster slots fill contiguously from 0 and
	    // DeactivateFrom clears the rest. For example, four players including the local one fill
	    // slots 0 to 2 and clear from 3 onward.
	    int index = 0;
	    for (int i = 0; i < PhotonNetwork.playerList.Length; i++)
	    {
	        if (PhotonNetwork.playerList[i] != PhotonNetwork.player)
	        {
                // The remote player's spiderColour custom property is passed to CustomiseManager
                // to colour its chat entry.
                var spiderColour = CustomiseManager.instance.GetSpiderColour((string)PhotonNetwork.playerList[i].customProperties["spiderColour"]);
	            int playerNumber = 0;
	            if (PhotonNetwork.playerList[i].customProperties.ContainsKey("pn"))
	            {
                    int.TryParse((string)PhotonNetwork.playerList[i].customProperties["pn"], out playerNumber);
	            }
                NNChat.instance.Activate(index++, PhotonNetwork.playerList[i].name, spiderColour.color, PhotonNetwork.playerList[i].isMasterClient);
	        }
	    }
        NNChat.instance.DeactivateFrom(index);

        NNChat.instance.SetLock(NetworkManager.inviteOnly);

        NNChat.instance.PlayerIsMaster(NetworkManager.isMaster);
        
	}

	public void SendChatMessage(string str)
	{
		if(!string.IsNullOrEmpty(str))
		{
			Debug.Log("SENDING INGAME CHAT: "+str);
            NNChat.instance.NewMessage(UnityEngine.Social.localUser.userName, str);
            NetworkManager.instance.SendChat(str);
		}
	}
	
	public void ChatReceived(NetworkManager.NetworkChat chatter)
	{
		Debug.Log("RECEIVED CHAT FROM: "+chatter.senderName+" msg: "+chatter.message);
        NNChat.instance.NewMessage(chatter.senderName, chatter.message);
	}
	
	public void HideChatUI() 
	{
        NNChat.instance.SetCoop(false);
	}

    public void SetLock(bool b)
    {
        // Only the master client can change invite-only; on other clients a request from NNChat's
        // lock callback is ignored.
        if (NetworkManager.isMaster)
        {
            NetworkManager.inviteOnly = b;
        }
    }

	public void SwitchToIngameChat() 
	{
        NNChat.instance.SelectIngameTab();
	}
}
