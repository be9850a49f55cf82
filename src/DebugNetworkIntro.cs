/*
 * Test entry point that connects to the network and then joins the first listed room or creates
 * one. It loads the first coop level from the campaign map once the master sees a second player.
 * OnGUI shows a centred status line for connecting, waiting for players or loading.
 */
using UnityEngine;

public class DebugNetworkIntro : MonoBehaviour
{
    void OnGUI()
    {
        GUI.skin = ObjectManager.instance.skin;
        string s = "CONNECTING";
        if (NetworkManager.connected)
        {
            // A master alone in the room waits, and any other connected state shows loading.
            if (NetworkManager.isMaster && PhotonNetwork.playerList.Length < 2)
            {
                s = "WAITING FOR PLAYERS";
            }
            else
            {
                s = "LOADING...";
            }
        }
        GUI.Label(new Rect(Screen.width / 2 - 200, Screen.height / 2 - 15, 400, 30), s);
    }

    /// <summary>
    /// Flags for the join flow: roomList marks that the wait for rooms has begun and roomUpdateTime
    /// records when, while creating and loading stop those steps from repeating.
    /// </summary>
    bool roomList;
    float roomUpdateTime;
    bool loading;
    bool creating;
    
    void Start()
    {
        // Clears the join flag before connecting so that Update starts looking for rooms.
        NetworkManager.joining = false;
        ((WebSocialLocalUser)WebSocial.instance.localUser).userName = "TEST DUDE";
        NetworkManager.instance.Connect();
        GameGUIManager.instance.hideGUI = true;
    }

    void Update()
    {
        if (NetworkManager.connected)
        {
            if (PhotonNetwork.room == null && !creating)
            {
                if (!NetworkManager.joining)
                {
                    // The first connected frame only records the time, and rooms are read once
                    // more than a second has passed.
                    if (!roomList)
                    {
                        roomList = true;
                        roomUpdateTime = Time.realtimeSinceStartup;
                    }
                    else if (Time.realtimeSinceStartup - roomUpdateTime > 1f)
                    {
                        NetworkManager.instance.UpdateRooms();
                        Debug.Log("ROOMS: " + NetworkManager.instance.availableRooms.Count);
                        // Joins the first listed room if any exist, otherwise creates a game and
                        // sets creating so this branch stops running.
                        if (NetworkManager.instance.availableRooms.Count > 0)
                        {
                            NetworkManager.instance.JoinRoom(NetworkManager.instance.availableRooms[0].name, null, null);
                        }
                        else
                        {
                            NetworkManager.instance.CreateGame(null, null);
                            creating = true;
                        }
                    }
                }
                else
                {
                    Debug.Log("JOINING ALREADY");
                }
            }
            else if (!loading)
            {
                // Only the master loads the level, once the room holds at least two players, and
                // loading prevents a second load.
                if (NetworkManager.isMaster && PhotonNetwork.room.playerCount > 1)
                {
                    LevelManager.instance.LoadLevel(CampaignMap.instance.coopLevels[0].name, true, false);
                    loading = true;
                }
            }
            else
            {
                Debug.Log("GOT A ROOM");
            }
        }
    }
}
