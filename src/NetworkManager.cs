using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

//network manager game scripts
public class NetworkManager : MonoBehaviour {

	/// <summary>
	/// The room events are raised from the Photon callbacks: createRoomEvent from OnCreatedRoom and
	/// joinRoomEvent from OnJoinedRoom, both with PhotonNetwork.room, and leaveRoomEvent from
	/// OnLeftRoom with null, so handlers must not assume a room.
	/// </summary>
	public delegate void RoomCallback(Room room);
	public static event RoomCallback createRoomEvent;
	public static event RoomCallback leaveRoomEvent;
	public static event RoomCallback joinRoomEvent;

	/// <summary>
	/// disconnectEvent is raised from OnDisconnectedFromPhoton with manualDisconnect, which is true
	/// when Disconnect started the drop and false when the connection was lost.
	/// </summary>
	public delegate void ConnectionCallback(bool manual);
	public static event ConnectionCallback disconnectEvent;


	/// <summary>
	/// connectedSound plays at the world origin when a player joins or leaves; newMasterSound plays
	/// when this client takes over as master.
	/// </summary>
	public AudioClip connectedSound;
	public AudioClip disconnectedSound;
	public AudioClip newMasterSound;

	
	/// <summary>
	/// Words masked by SanitiseMessage; matching ignores case and also hits inside longer words.
	/// </summary>
	public string[] profanities = new string[] {
		"fuck",
		"shit",
		"cunt",
		"bitch",
		"fag",
		"whore",
		"penis"
	};
	/// <summary>
	/// Played at the world origin by RPCChat for each message received from another player.
	/// </summary>
	public AudioClip messageSound;

	public const bool coopEnabled = true;

	/// <summary>
	/// Awake fills this cache. The getter searches the scene only while the cache is empty or the
	/// cached object has been destroyed, because a destroyed Unity object tests as false.
	/// </summary>
	private static NetworkManager _instance;
	public static NetworkManager instance {
		get {
			if( !_instance ) {
				_instance = FindObjectOfType(typeof(NetworkManager)) as NetworkManager;
			}
			return _instance;
		}
	}

	/// <summary>
	/// Smallest timescale allowed offline; the timeScale setter and PauseNetwork use it in place of
	/// zero.
	/// </summary>
	private const float ZEROTIME = 0.000001f;

	/// <summary>
	/// This object's PhotonView, fetched in Awake; the RPCs in this class go through it, and
	/// OnJoinedRoom may renumber it to the room's networkRPCID so that it matches the master's
	/// view.
	/// </summary>
	internal PhotonView photonView;
	/// <summary>
	/// Searched by region name in GetServerAddress; a port of 0 falls back to the Photon settings
	/// port in ConnectToRegion.
	/// </summary>
	public ServerAddress[] serverAddresses;
	/// <summary>
	/// Set by ChangeRegion before the region connection starts.
	/// </summary>
	internal ServerAddress currentRegion;
	/// <summary>
	/// Network time stamped by OnJoinedLobby and by LeaveRoom.
	/// </summary>
	internal float lobbyJoinTime;

	private System.Action joinRoomCallback;		//called when room is joined once network is back.
	private System.Action joinRoomFailCallback;	//used when joining fails for anyt reason.
	
	/// <summary>
	/// Prefab instantiated for the local player in CreateNetworkPlayer and for remote players in
	/// RPCCreatePlayer.
	/// </summary>
	public Player networkPlayerPrefab;

	//these get set when connecting etc
	internal List<RoomInfo> availableRooms = new List<RoomInfo>();
	
	public string gameName = "moo";
	/// <summary>
	/// Room property keys shown in the lobby room list, passed to CreateRoom. CanJoinRoom and
	/// JoinGameWithPlayer read inviteOnly, banned and playerNames from RoomInfo, so those keys must
	/// stay listed; networkRPCID is not listed and is only read after joining.
	/// </summary>
	private string[] lobbyProperties = new string[] {
		"inviteOnly", "owner", "level", "p", "playerNames", "banned", "pn","steam"
	};


	/// <summary>
	/// masterID holds the current master client's player ID. OnMasterClientSwitched copies it into
	/// oldMasterID before updating it, and OnPhotonPlayerDisconnected compares the leaving player
	/// against both. masterChanged is set once this client inherits the master role.
	/// </summary>
	private int oldMasterID;
	internal int masterID;
	internal bool masterChanged;
	
	/// <summary>
	/// Network time at which the current level began, set in Awake; UpdateProgress turns time minus
	/// this value into the room's elapsed-minutes text.
	/// </summary>
	internal static float levelStartTime = 0;
	
	/// <summary>
	/// Set true in Awake; connected reports false until a NetworkManager has woken, even while
	/// Photon is connected.
	/// </summary>
	public static bool networkAwake = false;
	public static bool gameInProgress = false;
	
	/// <summary>
	/// IDs of the players the master still waits on after a level load; LoadRemoteLevel and
	/// LoadRemoteCampaignLevel fill it and PlayerLoaded empties it.
	/// </summary>
	private static List<int> loadingPlayers = new List<int>();
	//the server sets this flag when loading a level, to indicate that it is waiting for clients to load
	internal static bool waitingForPlayerLoad = false;
	
	/// <summary>
	/// Network time of the last UpdateProgress call; Update uses it to space the calls five seconds
	/// apart.
	/// </summary>
	private float lastProgressUpdateTime;
	/// <summary>
	/// Largest gap seen between network time and Time.time. Offline, the time getter returns
	/// Time.time plus this value, so the clock does not jump back after a disconnect; ResetTime and
	/// Awake set it to zero.
	/// </summary>
	internal static float _timeOffset = 0.0f;
	
	/// <summary>
	/// Rollover state for the time getter. extraTime switches it to the offset formula, extraOffset
	/// is subtracted from PhotonNetwork.time, and lastNetworkTime is the previous raw reading used
	/// to spot a wrap. ResetTime clears the first two on each room join.
	/// </summary>
	private static bool extraTime = false;
	private static double extraOffset = 0.0;
	private static double lastNetworkTime = 0.0;
	
	
	//do not care about these functions at all row row
	public static float timeScale {
		get { return Time.timeScale; }
		// Offline, values below ZEROTIME are raised to it: 0 becomes 0.000001 and 0.5 stays 0.5.
		// While connected, any value is replaced by 1, so the game cannot be paused online through
		// this setter.
		set {
			//bullshit required to avoid 0 timescale
			//which makes shit dripple slow
			if( !connected ) {
				if( value < ZEROTIME ) {
					Time.timeScale = ZEROTIME;
				} else {
					Time.timeScale = value;
				}
			} else {
				Time.timeScale = 1.0f;
			}
		}
	}

	//this is unreliable and unused atm.  dumb.
	public static void PauseNetwork() {
		Time.timeScale = ZEROTIME;
	}

	//time works like so:
	//	for efficicency reasons, photon networking time rolls over every 23-ish hours:
	//	PhotonNetwork.time will reset to 0 when it passes a set time
	//  this is no good because timers.
	//
	//	so, we hack it.
	//	When time rolls over, the network time is detected to be smaller than it was
	public static float time {
		// Offline it returns Time.time + _timeOffset. Online it reads PhotonNetwork.time, and once
		// a wrap or a reading above 80000 has set extraTime, it returns networkTime - extraOffset.
		// Example: with extraOffset 0, a previous reading of 1000 and a new reading of 5,
		// extraOffset becomes -1000 and the result is 1005, continuing on from 1000. Until
		// extraTime is set, the result is networkTime modulo 86400.
		get {
			if( !connected || !instance ) {
				//looks like we're not connected
				return Time.time + _timeOffset;
			}
			//so calculate whatever the network time is,
			//and use that.

			float time = 0.0f;

			double networkTime = PhotonNetwork.time;

			// A reading smaller than the last one is treated as a wrap, except a reading of
			// exactly 0. Folding the old offset into the new one keeps later wraps continuous:
			// offset -1000, last reading 2000 and new reading 3 give offset -3000 and time 3003.
			if( lastNetworkTime > networkTime && networkTime != 0.0 ) {
				Debug.Log("Time loop: " + networkTime + " lnt: " + lastNetworkTime);
				extraTime = true;
				extraOffset = -( lastNetworkTime - extraOffset );
			}

			if( extraTime ) {
				time = (float)( networkTime - extraOffset );
			} else {
				// Before any wrap, a reading past 80000 seconds switches to offset mode, with
				// extraOffset equal to the whole days the modulo removed; a reading of 80500 gives
				// offset 0 and time 80500, and a later wrap is then handled by the branch above.
				time = (float)(networkTime % 86400);
				if( time > 80000 ) {
					//flag extra time...
					extraTime = true;
					extraOffset = networkTime - time;
				}
			}

			lastNetworkTime = PhotonNetwork.time;
			
			// The offline offset only ever grows, so Time.time + _timeOffset does not fall behind
			// the last network time returned.
			_timeOffset = Mathf.Max( _timeOffset, time - Time.time );
			
			return time;
		}
	}

	/// <summary>
	/// Called from OnJoinedRoom so that each room starts with fresh rollover state; lastNetworkTime
	/// is kept.
	/// </summary>
	private static void ResetTime() {
		_timeOffset = 0;
		extraTime = false;
		extraOffset = 0.0;
	}
	
	/// <summary>
	/// Shifts Unity's level timer by the current gap between network time and Time.time: network
	/// time 500, Time.time 120 and timeSinceLevelLoad 30 give 410.
	/// </summary>
	public static float timeSinceLevelLoad {
		get {
			if( instance && connected ) {				
				float time = NetworkManager.time - Time.time;
				
				return time + Time.timeSinceLevelLoad;
			}
			return Time.timeSinceLevelLoad;
		}
	}

	
	//pub level stuff

	static internal List<NetworkChat> chatMessages = new List<NetworkChat>();

	/// <summary>
	/// One entry in chatMessages. A null sender with an empty senderName marks system lines from
	/// AddNetworkMessage and player joins; time is network time.
	/// </summary>
	public class NetworkChat {
		public string senderName;
		public PhotonPlayer sender;
		public string message;
		public float time;
	}


	
	//extended teir of functions for the networking
	public void NetworkScatterSeed( Vector3 pos, Vector3 force, int viewID ) {
		// Targets Others, so the sending peer does not run RPCScatterSeed itself.
		photonView.RPC("RPCScatterSeed", PhotonTargets.Others, pos, force, viewID );
	}
	
	[RPC]
	public void RPCScatterSeed( Vector3 pos, Vector3 force, int viewID ) {

		//check if we already have an item with this view id, if so.. GTFO!
		//This only happens when multi-spawning
		PhotonView photon = PhotonView.Find(viewID);
		// An active object with this view ID means the item already exists here, so no second copy
		// is made; an inactive one does not block the spawn.
		if( photon && photon.gameObject.activeInHierarchy ) {
			return;
		}
		
		// The seed is spawned under the sender's view ID and made dynamic. The force is scaled by
		// 40, so the zero force that RPCLevelState sends just drops the seed in place.
		GameObject scatter = RecycleManager.instance.InstantiateGameObject( ObjectManager.instance.seedObject.gameObject, pos, Quaternion.identity, viewID );
		scatter.rigidbody.isKinematic = false;
		scatter.rigidbody.useGravity = true;
		scatter.rigidbody.AddForce( 40 * force );		
	}

	public void NetworkScatterResource( Vector3 pos, int viewID ) {
		photonView.RPC("RPCScatterResource", PhotonTargets.Others, pos, viewID );
	}
	/// <summary>
	/// A single position goes through the one-item RPC. Any other count, including zero, is sent as
	/// parallel arrays in which positions[i] pairs with viewIDs[i].
	/// </summary>
	public void NetworkScatterResources( Vector3[] positions, int[] viewIDs ) {
		if( positions.Length == 1 ) {
			NetworkScatterResource( positions[0], viewIDs[0] );
		} else {
			photonView.RPC ("RPCScatterResources", PhotonTargets.Others, positions, viewIDs );
		}
	}
	
	[RPC]
	void RPCScatterResource( Vector3 pos, int viewID ) {
		//check if we already have an item with this view id, if so.. GTFO!
		//This only happens when multi-spawning
		PhotonView photon = PhotonView.Find(viewID);
		if( photon && photon.gameObject.activeInHierarchy ) {
			Debug.Log("Scatter diamond: " + viewID + " but found: " + photon);
			return;
		}
		
		GameObject newResource = RecycleManager.instance.InstantiateGameObject( ObjectManager.instance.resourcePickup.gameObject, pos, Quaternion.identity, viewID );
		Pickup pickup = newResource.GetComponent<Pickup>();
		// GameEventManager is told of each resource spawned on this receiving peer.
		GameEventManager.instance.OnSpawnResource( pickup );
	}
	//scatter resources all in one block
	[RPC]
	void RPCScatterResources( Vector3[] positions, int[] viewIDs ) {
		// The loop is bounded by viewIDs.Length, so positions must have at least as many entries.
		for( int i = 0; i < viewIDs.Length; i++ ) {
			Vector3 position = positions[i];
			int viewID = viewIDs[i];
			RPCScatterResource( position, viewID );
		}
	}


	
	/// <summary>
	/// Sends a score pickup with its value and an optional goop, given by view ID, by name or both,
	/// to the other peers.
	/// </summary>
	public void NetworkScorePickup( Vector3 pos, Vector3 force, int id, int score, string goopName, int goopID ) {
		photonView.RPC( "RPCNetworkScorePickup", PhotonTargets.Others, pos, force, id, score, goopName, goopID );
	}
	
	[RPC]
	public void RPCNetworkScorePickup( Vector3 pos, Vector3 force, int id, int val, string goopName, int goopID ) {

		PhotonView photon = PhotonView.Find(id);
		if( photon && photon.gameObject.activeInHierarchy ) {
			return;
		}

		GameObject scorePickup = (GameObject)RecycleManager.instance.InstantiateGameObject( ObjectManager.instance.scorePickupPrefab.gameObject, pos, Quaternion.identity, id );
		ScorePickup score = scorePickup.GetComponent<ScorePickup>();


		GameObject goop = null;
		// A goopID of 0 or less skips the view lookup. If no view is found, a non-empty goopName
		// creates a fresh goop at the pickup's position; with neither, the score is set with a
		// null goop, which is what RPCLevelState sends.
		if( goopID > 0 ) {
			PhotonView goopView = PhotonView.Find( goopID );

			if( goopView ) {
				goop = goopView.gameObject;
			} 
		} 
		
		if( goop == null && !string.IsNullOrEmpty( goopName ) ) {
			goop = LevelPersistence.instance.CreateGoop( goopName, pos, Quaternion.identity );
			goop.gameObject.SetActive(true);
		}


		score.SetScore( val, goop );		


		scorePickup.rigidbody.isKinematic = false;
		scorePickup.rigidbody.useGravity = true;
		// Score pickups and fruit scale the force by 2, unlike the 40 used for seeds.
		scorePickup.rigidbody.AddForce( 2 * force );
	}
	
	/// <summary>
	/// The parameter order differs between this method (pos, id, force) and the RPC (pos, force,
	/// id), and the call reorders them. plantID defaults to -1, which means no plant to harvest.
	/// </summary>
	public void NetworkScatterFruit( Vector3 pos, int id, Vector3 force, int plantID = -1 ) {
		photonView.RPC("RPCScatterFruit", PhotonTargets.Others, pos, force, id, plantID );
	}
	
	[RPC]
	public void RPCScatterFruit( Vector3 pos, Vector3 force, int id, int plantID ) {
		
		//check if we already have an item with this view id, if so.. GTFO!
		//This only happens when multi-spawning
		PhotonView photon = PhotonView.Find(id);
		
		if( photon && photon.gameObject.activeInHierarchy ) {
			return;
		}
		
		//scatter SOME of our meat
		
		GameObject meatObj = RecycleManager.instance.InstantiateGameObject( ObjectManager.instance.fruitPrefab.gameObject, pos, Quaternion.identity, id );
		
		
		
		meatObj.rigidbody.isKinematic = false;
		meatObj.rigidbody.useGravity = true;
		meatObj.rigidbody.AddForce( 2 * force );
		
		AudioSource.PlayClipAtPoint( SoundManager.instance.dropSeed, pos );
		
		
		// A plant view ID of 0 or more makes the receiver run NetworkHarvest on that plant,
		// provided the plant is active and has a PlantSeedMaker.
		if( plantID >= 0 ) {
			PhotonView plantView = PhotonView.Find(plantID);
			
			if( plantView && plantView.gameObject.activeInHierarchy ) {
				PlantSeedMaker seedMaker = plantView.gameObject.GetComponent<PlantSeedMaker>();
				
				if( seedMaker ) {
					seedMaker.NetworkHarvest();
				}
			}
		}
	}

	/// <summary>
	/// Tells the other peers to recycle their copy of ob by view ID; the local object is not
	/// touched here, and an object without a PhotonView is only logged.
	/// </summary>
	public void RecycleNetwork( GameObject ob ) {
		PhotonView photon = ob.GetComponent<PhotonView>();
		if( photon ) {
			photonView.RPC("RPCRecycleNetwork", PhotonTargets.Others, photon.viewID );
		} else {
			Debug.LogError("Tried to network recycle " + ob + " but it has no photonview");
		}
	}

	[RPC]
	public void RPCRecycleNetwork( int viewID ) {
		DoRPCRecycleNetwork( viewID );
	}

	/// <summary>
	/// Unknown view IDs are ignored. checkLists is true only when RPCLevelState passes its
	/// recycleMe IDs; RPCRecycleNetwork leaves it false.
	/// </summary>
	private void DoRPCRecycleNetwork( int viewID, bool checkLists = false ) {
		PhotonView photon = PhotonView.Find(viewID);
		if( photon ) {
			RecycleManager.instance.Recycle( photon.gameObject, true );

			//if this is the first level state, then we must readd these things to the master lists so that
			//they're cleaned up properly.
			if( checkLists ) {
				// Each component is added to its static list only while its addedToList flag is
				// false, so an object that is already listed is not added twice.
				Stats stats = photon.gameObject.GetComponent<Stats>();
				if( stats && !stats.addedToList ) {
					Stats.allStats.Add(stats);
				}
				Plant plant = photon.gameObject.GetComponent<Plant>();
				if( plant && !plant.addedToList ) {
					Plant.allPlants.Add( plant );
				}
				Pickup pickup = photon.gameObject.GetComponent<Pickup>();
				if( pickup && !pickup.addedToList ) {
					Pickup.allPickups.Add( pickup );
				}
				UpgradeItem upgrade = photon.gameObject.GetComponent<UpgradeItem>();
				if( upgrade && !upgrade.addedToList ) {
					UpgradeItem.upgradeItems.Add( upgrade );
				}

			}

		}
	}

	/// <summary>
	/// region is the key that ChangeRegion looks up; server and port are passed to
	/// PhotonNetwork.Connect.
	/// </summary>
	[System.Serializable]
	public class ServerAddress {
		public string region = string.Empty;
		public string server = string.Empty;
		public int port;
		public bool disabled;
	}


	/// <summary>
	/// Snapshot of a departed player, built by RecordDisconnectedPlayer and matched by name in
	/// RPCCreatePlayer so the player can be restored. railturrets holds mini-turret research names,
	/// each prefixed with ';', for example ';a;b'.
	/// </summary>
	public class DisconnectedPlayer {
		public string name;
		public string turret;
		public Vector3 position;
		public int armour;
		public float health;
		public bool rail;
		public string railturrets;
		public string pets;
	}
	/// <summary>
	/// Replaced with a new list whenever a level loads remotely, so records only survive within one
	/// level.
	/// </summary>
	public static List<DisconnectedPlayer> disconnectedPlayers = new List<DisconnectedPlayer>();





	/// <summary>
	/// Sends RPCKick to the target alone, then adds the name to the room's banned list in the
	/// '|name|' form that CanJoinRoom checks: '' becomes '|bob|', and later '|bob||al|'. While a
	/// level is in progress, the kicked player's avatar is valued, stripped and removed here
	/// instead of waiting for the disconnect callback.
	/// </summary>
	public void KickPlayer( PhotonPlayer photon ) {

		photonView.RPC("RPCKick", photon );
		string banned = (string)PhotonNetwork.room.customProperties["banned"];
		if( !banned.Contains("|" + photon.name + "|") ) {
			banned += "|" + photon.name + "|";

			Hashtable customProperties = new Hashtable();
			customProperties["banned"] = banned;
			PhotonNetwork.room.SetCustomProperties( customProperties );
		}


		//destroy player stuff
		if( Level.instance && Level.instance.InProgress() ) {

			// Matches the Player whose view owner has the kicked player's ID; only the first match
			// is handled, because of the break.
			for( int i = 0; i < Player.players.Count; i ++ ) {
				Player p = Player.players[i];
				if( p && p.photonView != null && p.photonView.owner != null && p.photonView.owner.ID == photon.ID ) {


					DisconnectedPlayer distPlayer = RecordDisconnectedPlayer( p, photon );

					// The departing player's worth, as LevelPersistence values the record, is
					// credited to the shared gold.
					Level.instance.gold += LevelPersistence.instance.GetPlayerValue( distPlayer );


					if( p.fruit.fruitStored > 0 ) {
						p.fruit.SellFruitImmediately();
					}
					
					if( p.seeds.seedStored > 0 ) {
						p.ScatterSeeds( p.seeds.seedStored );
					}

					if( p.currentTurret ) {
						// A turret in the middle of an upgrade has its upgrade cost refunded
						// before it is recycled.
						if( p.currentTurret.upgrading ) {
							Level.instance.gold += p.currentTurret.upgrade.cost;
						}
						RecycleManager.instance.Recycle( p.currentTurret.gameObject );
					}


					// Removes the buffered RPCs of the player's view from the server, so later
					// joiners are not sent them.
					PhotonNetwork.RemoveRPCs( p.photonView );
					
					Player.players.Remove(p);
					Destroy( p.gameObject );
					break;
				}
			}			
		}		
	}


	/// <summary>
	/// Builds a record from the live Player and the PhotonPlayer's name. rail is set only when
	/// multiTurret is above 0, and the research name of each non-null mini-turret is appended after
	/// a ';'.
	/// </summary>
	DisconnectedPlayer RecordDisconnectedPlayer( Player p, PhotonPlayer gone ) {

		DisconnectedPlayer distPlayer = new DisconnectedPlayer();
		distPlayer.name = gone.name;
		distPlayer.position = p.transform.position;
		distPlayer.armour = p.armourLevel;
		distPlayer.health = p.health;
		distPlayer.railturrets = string.Empty;
		if( p.multiTurret > 0 ) {
			distPlayer.rail = true;
			for( int j = 0; j < p.multiTurrets.Length; j++ ) {
				if( p.multiTurrets[j] ) {
					distPlayer.railturrets += ";" + p.multiTurrets[j].researchName;
				}
			}
		}

		distPlayer.pets = string.Empty;
		Debug.Log("DISCONNECTED PETS: "+distPlayer.pets);
		
		if( p.currentTurret ) {
			distPlayer.turret = p.currentTurret.researchName;								
		}
		
		return distPlayer;
	}



	[RPC]
	public void RPCKick( PhotonMessageInfo info ) {
		// Only the current master client can kick; an RPCKick from anyone else is ignored.
		if( info.sender != PhotonNetwork.masterClient ) {
			return;
		}
		Debug.Log("KICKED!");
		// kickedFromServer and kickerName are static, so they outlive the scene change below.
		kickedFromServer = true;
		kickerName = PhotonNetwork.masterClient.name;
		LeaveRoom();
		timeScale = 1;
		
		// Disconnect sets manualDisconnect, so the OnDisconnectedFromPhoton that follows takes its
		// manual branch.
		instance.Disconnect();
		ChatManager.instance.HideChatUI();
		
		// If scene 1 is already loaded, its IntroScene is re-enabled and sent OnDisconnect instead
		// of the scene being loaded again.
		if( Application.loadedLevel == 1 ) {
			//back to intro
			IntroScene.instance.enabled = true;
			IntroScene.instance.SendMessage("OnDisconnect");
		} else {
			//back to intro
			Application.LoadLevelAsync(1);
		}
	}


	public void OnSendBufferFull() {
		Debug.LogError("SEND BUFFER FULL");
	}
	
	/// <summary>
	/// Photon callback for any disconnect; disconnectEvent gets manualDisconnect before the flag is
	/// cleared. A manual disconnect only clears flags, since Disconnect has already reset the rest.
	/// An unexpected one resets connecting, joining, gameInProgress and the timescale, sets
	/// connectionFail and returns to scene 1.
	/// </summary>
	public void OnDisconnectedFromPhoton() {
		NNManager.instance.SetOnline(false);

		if( disconnectEvent != null ) {
			disconnectEvent( manualDisconnect );
		}


		
		NNChat.instance.Clear();
		chatMessages.Clear();
		ChatManager.instance.HideChatUI();
		NNChat.instance.HideNow();

		//reset teh timescale n shit bitches
		if( manualDisconnect ) {
			manualDisconnect = false;
			Debug.Log("DISCONNECTED MANUALLY");
			connectionFail = false;
		} else {
			Debug.Log("DISCONNECTED NOT MANUALLY");
			
			connecting = false;
			joining = false;
			gameInProgress = false;
			
			timeScale = 1;
			
			connectionFail = true;
			
			ChatManager.instance.HideChatUI();
			ChatManager.instance.SetInGame( false );
			
			if( Application.loadedLevel == 1 ) {
				//back to intro
				IntroScene.instance.enabled = true;
				IntroScene.instance.SendMessage("OnDisconnect");
			} else {
				//back to intro
				Application.LoadLevelAsync(1);
			}
		}
	}
	
	/// <summary>
	/// The sender's own copy is stored as typed and the text goes to the others; each receiver
	/// builds its entry in RPCChat from PhotonMessageInfo and masks it with SanitiseMessage.
	/// </summary>
	public void SendChat( string message ) {
		NetworkChat chat = new NetworkChat();
		chat.message = message;
		chat.sender = PhotonNetwork.player;
		chat.senderName = PhotonNetwork.player.name;
		chat.time = time;
		chatMessages.Add( chat );
		
		photonView.RPC("RPCChat", PhotonTargets.Others, message);
	}
	
	//network and local chat both call "RPCChat"
	//this distinguishes whether it is local chat
	[RPC]
	public void RPCChat( string chat, PhotonMessageInfo info ) {
		// Sender identity comes from PhotonMessageInfo, not from the payload, and the time is this
		// peer's network time on receipt.
		NetworkChat netChat = new NetworkChat();
		netChat.message = SanitiseMessage( chat );
		netChat.sender = info.sender;
		netChat.senderName = info.sender.name;
		netChat.time = time;
		chatMessages.Add(netChat);
		
		ChatManager.instance.ChatReceived( netChat );
		
		AudioSource.PlayClipAtPoint(messageSound, Vector3.zero );
	}

	/// <summary>
	/// Writes '*' over each profanity found in str, at the same positions in a copy, searching
	/// without regard to case and restarting from index+1 so overlapping hits are caught. Example:
	/// 'Shitake' becomes '****ake'. The input string is not changed.
	/// </summary>
	public string SanitiseMessage( string str ) {
		char[] message = str.ToCharArray();

		for( int i = 0; i < profanities.Length; i++ ) {
			string badWord = profanities[i];
			for( int index = str.IndexOf( badWord, System.StringComparison.CurrentCultureIgnoreCase ); index >= 0;
				index = str.IndexOf( badWord, index + 1, System.StringComparison.CurrentCultureIgnoreCase ) ) {
				for( int j = 0; j < badWord.Length; j++ ) {
					message[ index + j] = '*';
				}
			}
		}

		return new string(message);
	}


	/// <summary>
	/// A restart is LoadRemoteLevel with progress shown and restarting set; RPCLoadRemoteLevel
	/// passes the restarting flag on to LevelManager.
	/// </summary>
	public void RestartRemoteLevel( string name ) {
		LoadRemoteLevel( name, true, true );
	}

	public void LoadRemoteLevel( string name, bool showProgress ) {
		LoadRemoteLevel( name, showProgress, false );
	}
	/// <summary>
	/// Master-side start of a synced load. loadingPlayers gets every player ID, the master's
	/// included, and PlayerLoaded counts them down as each peer's Awake reports in: three players
	/// start at 3. The level room property is set for later joiners and networkRPCID is cleared,
	/// then the others are told to load.
	/// </summary>
	public void LoadRemoteLevel( string name, bool showProgress, bool restarting ) {

		disconnectedPlayers = new List<DisconnectedPlayer>();

		loadingPlayers = new List<int>();
		for( int i = 0; i < PhotonNetwork.playerList.Length; i ++ ) {
			loadingPlayers.Add( PhotonNetwork.playerList[i].ID );
		}
		Debug.Log("loading remot e- players: " + loadingPlayers.Count );
		waitingForPlayerLoad = true;

		Hashtable prop = new Hashtable();
		prop["level"] = name;
		prop["networkRPCID"] = string.Empty;
		PhotonNetwork.room.SetCustomProperties(prop);
	
		photonView.RPC("RPCLoadRemoteLevel", PhotonTargets.Others, name, showProgress, restarting );
	}
	
	[RPC]
	public void RPCLoadRemoteLevel( string name, bool showProgress, bool restarting ) {

		NNListCreateCoop.instance.Hide();

		disconnectedPlayers = new List<DisconnectedPlayer>();

		LevelManager.instance.restartingLevel = restarting;
		LevelManager.instance.LoadLevel(name, showProgress, false);

		waitingForPlayerLoad = true;
		// Pausing the message queue holds further incoming RPCs until Awake turns it back on in
		// the loaded scene.
		PhotonNetwork.isMessageQueueRunning = false;
		NNSnapshot.instance.Hide();
	}

	/// <summary>
	/// Campaign variant of LoadRemoteLevel: it tracks players the same way, but leaves networkRPCID
	/// as it is, and clients load through CampaignMap.RemoteLoadLevel.
	/// </summary>
	public void LoadRemoteCampaignLevel(string name, bool background ) {

		disconnectedPlayers = new List<DisconnectedPlayer>();

		loadingPlayers = new List<int>();
		for( int i = 0; i < PhotonNetwork.playerList.Length; i ++ ) {
			loadingPlayers.Add( PhotonNetwork.playerList[i].ID );
		}
		Debug.Log("loading remot e- players: " + loadingPlayers.Count );
		waitingForPlayerLoad = true;

		
		Hashtable prop = new Hashtable();
		prop["level"] = name;
		PhotonNetwork.room.SetCustomProperties(prop);
		
		photonView.RPC("RPCLoadRemoteCampaignLevel", PhotonTargets.Others, name, background );
	}
	
	[RPC]
	public void RPCLoadRemoteCampaignLevel( string name, bool background ) {

		NNListCreateCoop.instance.Hide();

		disconnectedPlayers = new List<DisconnectedPlayer>();

		waitingForPlayerLoad = true;
		PhotonNetwork.isMessageQueueRunning = false;
		CampaignMap.instance.RemoteLoadLevel( name, background );
	}

	/// <summary>
	/// Only records the scene in the room properties, with no RPC; OnJoinedRoom reads the property
	/// so that a later joiner loads level select.
	/// </summary>
	public void LoadRemoteLevelSelect( string name ) {
		disconnectedPlayers = new List<DisconnectedPlayer>();
		
		Hashtable prop = new Hashtable();
		prop["level"] = name;
		PhotonNetwork.room.SetCustomProperties(prop);
	}

	/// <summary>
	/// Linear search for the first entry whose region matches; returns null when none does, and
	/// ChangeRegion then does nothing.
	/// </summary>
	private ServerAddress GetServerAddress( string region ) {
		foreach( ServerAddress address in serverAddresses ) {
			if( address.region == region ) {
				return address;
			}
		}
		return null;
	}

	/// <summary>
	/// Disconnects first if needed, saves the region to XPlayerPrefs and starts ConnectToRegion,
	/// which waits for Photon to reach Disconnected before connecting.
	/// </summary>
	public void ChangeRegion( string region ) {

		ServerAddress address = GetServerAddress( region );
		if( address != null ) {
			if( connected || connecting ) {
				Disconnect();
			}
			connecting = true;
			currentRegion = address;

			XPlayerPrefs.SetString("photonserver-region", region);
			
			StopCoroutine("ConnectToRegion");
			StartCoroutine(ConnectToRegion( address ) );
		}
	}
	private IEnumerator ConnectToRegion( ServerAddress addr ) {

		while( PhotonNetwork.connectionState != ConnectionState.Disconnected ) {
			yield return null;
		}

		// A port of 0 uses the Photon settings port. The version string 'v' plus the build number
		// keeps builds apart, since Photon only matches players with the same game version.
		PhotonNetwork.Connect( addr.server, addr.port == 0 ? PhotonNetwork.PhotonServerSettings.ServerPort : addr.port, PhotonNetwork.PhotonServerSettings.AppID, "v" + WebSocialConfig.instance.buildNumber );
	}


	/// <summary>
	/// The connecting flag stops DoConnect from starting twice; runInBackground keeps the game
	/// updating while the window is unfocused.
	/// </summary>
	public void Connect() {
		if( !connecting ) {
			connecting = true;
			
			Application.runInBackground = true;
			
			StartCoroutine(DoConnect());
		}
	}
	private IEnumerator DoConnect() {
		// Waits out a Disconnecting state, then sets the player name from WebSocial before
		// connecting, so peers and the ban and name lists see that name.
		while( PhotonNetwork.connectionState == ConnectionState.Disconnecting ) {
			yield return null;
		}
		
		PhotonNetwork.player.name = WebSocial.instance.localUser.userName;
		connecting = true;




		//this version dictates foobar server / etc
		PhotonNetwork.ConnectUsingSettings("v" + WebSocialConfig.instance.buildNumber);
	}


	
	/// <summary>
	/// Set by Disconnect and read by OnDisconnectedFromPhoton to tell a chosen disconnect from a
	/// lost connection.
	/// </summary>
	static private bool manualDisconnect = false;

	/// <summary>
	/// joining is true from JoinRoom or CreateGame until the join or create succeeds or fails, and
	/// isMaster is false while it is set. connecting is set by Connect and ChangeRegion and cleared
	/// on joining the lobby, on failure or on Disconnect.
	/// </summary>
	internal static bool joining = false;
	internal static bool connecting = false;

	public static string kickerName = string.Empty;
	public static bool kickedFromServer = false;

	/// <summary>
	/// Marks the disconnect as manual before calling Photon, clears the saved rejoin keys, destroys
	/// the local player's PhotonView component and resets chat and the connection flags.
	/// </summary>
	public void Disconnect() {
		Debug.Log("MANUAL DISCONNECT");
		manualDisconnect = true;
		connectionFail = false;

		PhotonNetwork.Disconnect();
		PlayerPrefs.DeleteKey("network-lastJoinTime");
		PlayerPrefs.DeleteKey("network-lastRoom");
		PlayerPrefs.Save();
		
		if( Player.me ) {
			Destroy( Player.me.photonView );
		}
		
		NNChat.instance.Clear();
		chatMessages.Clear();
		ChatManager.instance.HideChatUI();
		
		if( CampaignMap.instance ) {
			CampaignMap.instance.connectionFailed = false;
		}
		
		connecting = false;
		joining = false;
		gameInProgress = false;
		
		if( GameGUIManager.instance.pauseInBG ) {
			Application.runInBackground = true;
		}
	}

	/// <summary>
	/// Photon callback when a connection attempt fails: flags are reset, the cause is handed to
	/// CampaignMap and stored as text through GetErrorMessage, and the game returns to scene 1.
	/// </summary>
	public void OnFailedToConnectToPhoton( DisconnectCause cause ) {


		connecting = false;
		joining = false;

		CampaignMap.instance.enabled = true;
		CampaignMap.instance.connectionFailReason = cause;
		connectionFailMessage = GetErrorMessage( cause );
		
		
		CampaignMap.instance.connectionFailed = true;
		

		connecting = false;
		joining = false;
		gameInProgress = false;
		
		timeScale = 1;
		
		connectionFail = true;
		manualDisconnect = false;

		ChatManager.instance.HideChatUI();


		if( Application.loadedLevel == 1 ) {
			//back to intro
			IntroScene.instance.enabled = true;
			IntroScene.instance.SendMessage("OnDisconnect");
		} else {
			//back to intro
			Application.LoadLevelAsync(1);
		}
	}

	/// <summary>
	/// Uses the enum member's name as the message text.
	/// </summary>
	public string GetErrorMessage( DisconnectCause cause ) {
		return cause.ToString();
	}






	/// <summary>
	/// Rebuilds availableRooms from Photon's list, keeping only visible, open rooms and moving the
	/// room saved under network-lastRoom to the front. Example: rooms A, B and C with B saved give
	/// B, A, C; if B is closed, it is dropped and logged.
	/// </summary>
	public void UpdateRooms() {
		
		string lastRoom = string.Empty;
		if( PlayerPrefs.HasKey("network-lastRoom") ) {
			lastRoom = PlayerPrefs.GetString("network-lastRoom", string.Empty );
		}


		RoomInfo[] rooms = PhotonNetwork.GetRoomList();
		availableRooms = new List<RoomInfo>();
		
		RoomInfo lastRoomInfo = null;
				

		for( int i = 0; i < rooms.Length; i ++ ) {
			RoomInfo info = rooms[i];
			
			if( info.visible && info.open ) {
				if( info.name == lastRoom ) {
					lastRoomInfo = info;
				} else {
					availableRooms.Add(info);
				}
			} else {
				Debug.Log( info.name + " is not visible or open" );
			}
		}
		
		if( lastRoomInfo != null ) {
			availableRooms.Insert( 0, lastRoomInfo );
		}	
	}

	/// <summary>
	/// When connected, publishes colour, decal and clothing as player properties. While in a room
	/// with a local Player, colour and decal are also pushed by RPC so that existing avatars
	/// update; clothing travels only in the properties.
	/// </summary>
	public void UpdateCustomisation() {
		if( connected ) {
			Hashtable customProperties = new Hashtable();
			customProperties["spiderColour"] = XPlayerPrefs.GetString("player-spidercolour", string.Empty);
			customProperties["spiderDecal"] = XPlayerPrefs.GetString("player-spiderdecal", string.Empty);			
			customProperties["clothing"] = XPlayerPrefs.GetString("player-clothing", string.Empty);			
			PhotonNetwork.player.SetCustomProperties(customProperties);
			
			if( PhotonNetwork.room != null && Player.me ) {
				photonView.RPC( "RPCCustomisationChange", PhotonTargets.Others, PhotonNetwork.player.ID, customProperties["spiderColour"], customProperties["spiderDecal"] );
			}
		}
	}

	[RPC]
	public void RPCCustomisationChange( int playerID, string spiderCol, string spiderDecal ) {
		// Applies to each Player owned by playerID; a name that CustomiseManager cannot resolve
		// leaves the current look unchanged.
		for( int i = 0; i < Player.players.Count; i ++ ) {
			Player p = Player.players[i];
			if( p && p.photonView && p.photonView.ownerId == playerID ) {
				
				CustomiseManager.SpiderColour colour = CustomiseManager.instance.GetSpiderColour( spiderCol );
				if( colour != null ) {
					p.SetSpiderColour( colour.color );
				}
				CustomiseManager.SpiderDecal decal = CustomiseManager.instance.GetSpiderDecal( spiderDecal );
				if( decal != null ) {
					p.SetSpiderDecal( decal.tex );
				}
			}
		}
	}

	//BEGIN LOBBY CODE



	public void OnJoinedLobby() {

		Analytics.instance.Event("coop","join lobby");

		// Stamps the lobby time and publishes customisation plus ping as 'pn' before any room is
		// joined; the connecting phase ends here.
		lobbyJoinTime = time;

		Hashtable customProperties = new Hashtable();
		customProperties["spiderColour"] = XPlayerPrefs.GetString("player-spidercolour", string.Empty);
		customProperties["spiderDecal"] = XPlayerPrefs.GetString("player-spiderdecal", string.Empty);
		customProperties["clothing"] = XPlayerPrefs.GetString("player-clothing", string.Empty);
		customProperties["pn"] = string.Empty + PhotonNetwork.GetPing();
		PhotonNetwork.player.SetCustomProperties(customProperties);
		
		connecting = false;

		UpdateRooms();
	}

	/// <summary>
	/// Clears joining, runs the fail callback if one was given and drops both callbacks, so a later
	/// join does not fire stale ones.
	/// </summary>
	public void OnPhotonJoinRoomFailed() {
		joining = false;
		if(joinRoomFailCallback != null ) {
			joinRoomFailCallback();
		}
		joinRoomCallback = null;
		joinRoomFailCallback = null;

		Debug.Log( Time.frameCount + " join room failed" );
	}

	/// <summary>
	/// Searches availableRooms, so UpdateRooms must have run first. Joins the first room this
	/// player may enter whose playerNames contains '|name|', compared in lower case: 'Bob' matches
	/// '|al|bob|'. Returns false without joining when nothing matches.
	/// </summary>
	public bool JoinGameWithPlayer( string name, System.Action callback, System.Action fail ) {
		for( int i = 0; i < availableRooms.Count; i++ ) {
			RoomInfo info = availableRooms[i];
			if( CanJoinRoom( PhotonNetwork.player, info) ) {
				string names = (string)info.customProperties["playerNames"];
				names = names.ToLower();
				if( names.Contains("|" + name.ToLower() + "|") ) {
					JoinRoom( info.name, callback, fail );
					Analytics.instance.Event("coop","join friend");
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Stores the callbacks for OnJoinedRoom or OnPhotonJoinRoomFailed and sets joining. The rejoin
	/// keys are cleared here, and OnJoinedRoom writes them again on success.
	/// </summary>
	public void JoinRoom( string name, System.Action callback, System.Action fail ) {
		joinRoomCallback = callback;
		joinRoomFailCallback = fail;
		joining = true;


		PlayerPrefs.DeleteKey("network-lastJoinTime");
		PlayerPrefs.DeleteKey("network-lastRoom");
		PlayerPrefs.Save();
		
		PhotonNetwork.JoinRoom( name );
	}

	/// <summary>
	/// Clears the rejoin keys so UpdateRooms no longer promotes this room, then leaves; OnLeftRoom
	/// does the chat cleanup.
	/// </summary>
	public void LeaveRoom() {


		PlayerPrefs.DeleteKey("network-lastJoinTime");
		PlayerPrefs.DeleteKey("network-lastRoom");
		PlayerPrefs.Save();

		PhotonNetwork.LeaveRoom();

		lobbyJoinTime = time;
	}

	/// <summary>
	/// Creates a visible, open room for up to 4 players with the lobby-visible properties.
	/// autoCleanUpPlayerObjects is turned off, so a leaving player's objects stay until
	/// OnPhotonPlayerDisconnected deals with them. networkRPCID carries this view's ID so joiners
	/// can align their manager's view with it.
	/// </summary>
	public void CreateGame(System.Action callback, System.Action fail) {

		Analytics.instance.Event("coop","create game");

		PhotonNetwork.autoCleanUpPlayerObjects = false;
		
		Hashtable customProperties = new Hashtable();
		customProperties["inviteOnly"] = "no";
		customProperties["p"] = string.Empty;
		customProperties["banned"] = string.Empty;
		customProperties["pn"] = string.Empty + PhotonNetwork.GetPing();
		
		customProperties["owner"] = WebSocial.instance.localUser.userName;
		customProperties["playerNames"] = "|" + WebSocial.instance.localUser.userName + "|";
		customProperties["networkRPCID"] = string.Empty + photonView.viewID;
		customProperties["steam"] = string.Empty;
		
		string joinTime = System.DateTime.Now.ToLongTimeString();
		// The room name joins the user name, this GameObject's name and the local time of day.
		string name = WebSocial.instance.localUser.userName + " - " + this.name + " - " + joinTime;
		
		PhotonNetwork.CreateRoom( name, true, true, 4, customProperties, lobbyProperties );
		
		joining = true;
		joinRoomCallback = callback;
		joinRoomFailCallback = fail;
	}	
	
	/// <summary>
	/// Runs OnLevelComplete here and, through RPCNetworkBackToMenu, on the others, which also send
	/// their clients to the menu through LevelManager.
	/// </summary>
	public void NetworkBackToMenu() {
		
		OnLevelComplete();

		photonView.RPC("RPCNetworkBackToMenu", PhotonTargets.Others );
	}
	
	[RPC]
	public void RPCNetworkBackToMenu() {

		OnLevelComplete();

		LevelManager.instance.ClientBackToMenu();
	}

	/// <summary>
	/// Reads as true only when the current room's inviteOnly is 'yes'; a missing key, any other
	/// value or no room reads as false. Setting it writes 'yes' or 'no' and republishes all room
	/// properties; with no room, it does nothing.
	/// </summary>
	static internal bool inviteOnly {
		get {
			return PhotonNetwork.room != null && PhotonNetwork.room.customProperties.ContainsKey("inviteOnly") && (string)PhotonNetwork.room.customProperties["inviteOnly"] == "yes";
		}
		set {
			if( PhotonNetwork.room != null ) {
				PhotonNetwork.room.customProperties["inviteOnly"] = value ? "yes" : "no";
				PhotonNetwork.room.SetCustomProperties( PhotonNetwork.room.customProperties );
			}
		}
	}


	/// <summary>
	/// A room is joinable when it is not full, inviteOnly is not 'yes' and banned has no '|name|'
	/// entry; 4 of 4 players, or banned '|bob|', rejects bob.
	/// </summary>
	public bool CanJoinRoom( PhotonPlayer p, RoomInfo room ) {
		if( room.playerCount < room.maxPlayers ) {
			string inviteOnly = (string)room.customProperties["inviteOnly"];
			if( inviteOnly != "yes" ) {
				string banned = (string)room.customProperties["banned"];
				if( !banned.Contains("|" + p.name + "|") ) {
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// After the room is created, each other PhotonView component found in the scene is destroyed,
	/// while its GameObject stays; then createRoomEvent fires.
	/// </summary>
	public void OnCreatedRoom() {

		joining = false;

		if( Application.isPlaying ) {
			PhotonView[] photons = FindObjectsOfType(typeof(PhotonView)) as PhotonView[];
			for( int i = 0; i < photons.Length; i++ ) {
				if( photons[i] != photonView ) {
					Destroy( photons[i] );
				}
			}
			if( createRoomEvent != null ) {
				createRoomEvent(PhotonNetwork.room);
			}
		}
		Debug.Log( "Created room" );
	}

	/// <summary>
	/// Clears joining and runs the fail callback if one was given.
	/// </summary>
	public void OnPhotonCreateRoomFailed() {
		Debug.Log( "Create room failed" );
		joining = false;
		
		if(joinRoomFailCallback != null ) {
			joinRoomFailCallback();
		}
	}

	private void SetupVoiceChat( int playerID, int viewID ) {
	}

    [RPC]
    private void RPCSetupVoiceChat(int playerID, int viewID)
    {
		SetupVoiceChat( playerID, viewID );
    }

    [RPC]
    private void RPCSetupVoiceChat(int playerID, int viewID, int data)
    {
		StartCoroutine( DoSetupVoiceChat( playerID, viewID, data ) );

    }

    private IEnumerator DoSetupVoiceChat(int playerID, int viewID, int data)
    {
        yield return null;
    }

	/// <summary>
	/// Runs for rooms both created and joined. It resets rollover time, saves the room and the join
	/// time in whole seconds (DateTime ticks divided by 10,000,000) as rejoin keys, switches chat,
	/// runs and clears the join callback and records the master's ID.
	/// </summary>
	public void OnJoinedRoom() {
		joining = false;
		ResetTime();
		
		NNManager.instance.SetOnline( true );
		
		if( joinRoomEvent != null ) {
			joinRoomEvent( PhotonNetwork.room );
		}

		chatMessages = new List<NetworkChat>();
		
		PlayerPrefs.SetString( "network-lastJoinTime", string.Empty + System.DateTime.Now.Ticks/10000000 );
		PlayerPrefs.SetString( "network-lastRoom", string.Empty + PhotonNetwork.room.name );
		PlayerPrefs.Save();
		
		
		ChatManager.instance.SwitchToIngameChat();

		AddNetworkMessage("Connected");
		
		if(joinRoomCallback != null ) {
			joinRoomCallback();
		}

		joinRoomCallback = null;
		joinRoomFailCallback = null;

		masterID = PhotonNetwork.masterClient.ID;
		
		// A joiner that is not master follows the room's level property. Level select or a
		// campaign level is loaded with the message queue paused. An empty or intro level instead
		// adopts the master's networkRPCID as this view's ID, so RPCs between the two managers
		// address the same view.
		if( !isMaster ) {
			
			Analytics.instance.Event("coop","join game");


			string level = string.Empty;
			if( PhotonNetwork.room.customProperties.ContainsKey("level") ) {
				level = (string)PhotonNetwork.room.customProperties["level"];
			}

			if( level != LevelManager.instance.introLevelName && level != string.Empty && level != null ) {
				if( level == LevelManager.instance.levelSelectName ) {	
					PhotonNetwork.isMessageQueueRunning = false;
					LevelManager.instance.LoadLevelSelect();
				} else {
					PhotonNetwork.isMessageQueueRunning = false;
					CampaignMap.instance.RemoteLoadLevel( level, false );
				}
			} else if( PhotonNetwork.room.customProperties.ContainsKey("networkRPCID") ) {
				//we can assume these values are 0 because the server will set them as such when the level ends.
				string str = (string)PhotonNetwork.room.customProperties["networkRPCID"];
				// An empty networkRPCID, as LoadRemoteLevel writes it, leaves the view ID
				// unchanged.
				if( str != string.Empty ) {
					photonView.viewID = int.Parse(str);
				}
			}
		}

        SetupVoiceChat(PhotonNetwork.player.ID, 0);
	}

	/// <summary>
	/// Clears network views and RPCs through CleanUpRPCS, then pauses the message queue until Awake
	/// resumes it.
	/// </summary>
	public void ClearNetworkForLoading() {
		CleanUpRPCS();
		PhotonNetwork.isMessageQueueRunning = false;
	}

	/// <summary>
	/// Update calls this about every five seconds. In a game, the master publishes ping and the
	/// elapsed minutes as room properties; otherwise the ping goes out as a player property.
	/// Example: 125 s gives '2m', while 60 s or less gives '&lt;1m'.
	/// </summary>
	public void UpdateProgress() {
		if( isMaster ) {
			Hashtable customProperties = new Hashtable();
			customProperties["pn"] = string.Empty + PhotonNetwork.GetPing();
			
			if( gameInProgress ) {
				int timeSeconds = Mathf.FloorToInt( time - levelStartTime );
				string text = string.Empty;
				if( timeSeconds > 60 ) {
					text = (timeSeconds / 60) + "m";
				} else {
					text = "<1m";
				}

				customProperties["p"] = text;

				PhotonNetwork.room.SetCustomProperties( customProperties );
			} else {
				Hashtable properties = new Hashtable();
				properties["pn"] = string.Empty + PhotonNetwork.GetPing();
				
				PhotonNetwork.player.SetCustomProperties( properties );
			}
		} else {
			Hashtable customProperties = new Hashtable();
			customProperties["pn"] = string.Empty + PhotonNetwork.GetPing();
			
			PhotonNetwork.player.SetCustomProperties( customProperties );
		}
	}

	/// <summary>
	/// Clears gameInProgress. The master resets level and progress in the room and republishes its
	/// view ID as networkRPCID for joiners. CleanUpRPCS runs two seconds later through Invoke, so
	/// this component must still be alive then.
	/// </summary>
	public void OnLevelComplete() {

		gameInProgress = false;

		if( isMaster ) {



			PhotonNetwork.room.customProperties["level"] = string.Empty;
			PhotonNetwork.room.customProperties["p"] = string.Empty;			
			PhotonNetwork.room.customProperties["networkRPCID"] = string.Empty + photonView.viewID;
			
			PhotonNetwork.room.SetCustomProperties( PhotonNetwork.room.customProperties );
		}
		

		Invoke("CleanUpRPCS", 2 );

	}

	/// <summary>
	/// The master drops the buffered RPCs in group 0. Then each peer destroys the PhotonView
	/// components it owns, plus scene views on the master, keeping this manager's view.
	/// </summary>
	private void CleanUpRPCS() {
		if( isMaster ) {
			PhotonNetwork.RemoveRPCsInGroup(0);
		}
		
		PhotonView[] photons = FindObjectsOfType(typeof(PhotonView)) as PhotonView[];
		for( int i = 0; i < photons.Length; i++ ) {
			
			if( photons[i] != photonView ) {
				if( photons[i].isMine || ( photons[i].isSceneView && isMaster ) ) {
					Destroy( photons[i] );
				}
			}
		}
	}

	/// <summary>
	/// Resets the chat log and UI, then fires leaveRoomEvent with null.
	/// </summary>
	public void OnLeftRoom() {
		
		chatMessages = new List<NetworkChat>();
		
		ChatManager.instance.HideChatUI();
		NNChat.instance.Clear();
		
		if( leaveRoomEvent != null ) {
			leaveRoomEvent( null );
		}
	}

	/// <summary>
	/// True while offline and not connecting, so single-player runs as master; online, only the
	/// Photon master client gets true, and never while a join is pending. Example: joining,
	/// connected and connecting all false gives true; connected but not the master client gives
	/// false.
	/// </summary>
	public static bool isMaster {
		get {
			return !joining && ( ( !connected && !connecting ) || PhotonNetwork.isMasterClient );
		}
	}
	/// <summary>
	/// Requires networkAwake as well as a live Photon connection.
	/// </summary>
	public static bool connected {
		get { return networkAwake && PhotonNetwork.connected; }
	}
	//END LOBBY CODE
	public int playerCount {
		get {
			return PhotonNetwork.playerList.Length;
		}
	}

	/// <summary>
	/// Takes over the singleton, zeroes the offline offset and resumes the message queue paused
	/// before a load. In a networked scene other than the intro, it marks the game in progress,
	/// swaps in the network player, reports the load (clients to the master by RPC, the master to
	/// itself through PlayerLoaded) and stamps levelStartTime.
	/// </summary>
	void Awake() {
		_instance = this;
		_timeOffset = 0.0f;
		
		networkAwake = true;
		
		PhotonNetwork.unreliableCommandsLimit = 200;
		photonView = GetComponent<PhotonView>();
		PhotonNetwork.isMessageQueueRunning = true;
		


		
		if( connected && LevelManager.instance && PhotonNetwork.masterClient != null ) {
			
			Player.FindScenePlayer();
			
			masterID = PhotonNetwork.masterClient.ID;
			
			//if this is a remote level, we must create network player and wait for a response from the remote player
			//else we just wait for a response from the remote player
			if( Application.loadedLevelName != LevelManager.instance.introLevelName ) {
				gameInProgress = true;

				CreateNetworkPlayer();

				if( !isMaster ) {
					photonView.RPC( "RPCClientLoadedLevel", PhotonTargets.MasterClient, Application.loadedLevelName, PhotonNetwork.player );
					SetupVoiceChat( PhotonNetwork.player.ID, 0 );
				} else {
					PlayerLoaded( PhotonNetwork.player );
					SetupVoiceChat( PhotonNetwork.player.ID, 0 );
				}
				
				levelStartTime = time;
			}
		}
	}

	[RPC]
	public void RPCClientLoadedLevel( string level, PhotonPlayer player ) {
		// Only counts a report naming the scene the master has loaded; a report from another scene
		// is ignored.
		if( level == Application.loadedLevelName ) {

			PlayerLoaded( player );
		}
	}

	/// <summary>
	/// Removing an ID that is not in the list does nothing. When the count reaches zero, the master
	/// clears waitingForPlayerLoad and tells the others. With players 1, 2 and 3, the master
	/// removes 1 in its own Awake, and the last client's report empties the list.
	/// </summary>
	private void PlayerLoaded( PhotonPlayer player ) {
		
		//get rid of player in list of expected players
		loadingPlayers.Remove( player.ID );
		
		Debug.Log( player.ID + " loaded: " + loadingPlayers.Count + " remaining" );
		
		
		
		//if list is empty, the level is ready to be played
		if( loadingPlayers.Count == 0 ) {
			waitingForPlayerLoad = false;
			
			photonView.RPC("RPCAllClientsReady", PhotonTargets.Others );
		}	
	}

	[RPC]
	private void RPCAllClientsReady() {
		waitingForPlayerLoad = false;
	}
	
	/// <summary>
	/// Gold and score are sent to the others as whole values rather than changes.
	/// </summary>
	[RPC]
	private void RPCGoldChange( int gold ) {
		Level.instance.NetworkSetGold( gold );
	}

	public void GoldChange( int gold ) {
		photonView.RPC("RPCGoldChange", PhotonTargets.Others, gold );		
	}

	[RPC]
	private void RPCScoreChange( int score ) {
		Level.instance.NetworkSetScore( score );
	}	
	public void ScoreChange( int score ) {
		photonView.RPC("RPCScoreChange", PhotonTargets.Others, score );		
	}

	/// <summary>
	/// While in a room, ping and progress are republished once more than five seconds of network
	/// time have passed; Photon's error count is cleared every frame.
	/// </summary>
	void Update() {

		if( connected && PhotonNetwork.room != null ) {
			if( time - lastProgressUpdateTime > 5 ) {
				UpdateProgress();
				lastProgressUpdateTime = time;
			}

			NetworkingPeer.ClearErrorCount();
		}
	}

	#region Intro
	/// <summary>
	/// Set here by SkipIntro and IntroFinished, and remotely by RPCSkipIntro. SendLevelState reads
	/// it to skip the intro for joiners, and RPCCreatePlayer reads it to wake new avatars.
	/// </summary>
	private bool introFinished = false;
	public void SkipIntro() {
		introFinished = true;
		if( connected ) {
			photonView.RPC("RPCSkipIntro", PhotonTargets.Others );
		}
	}
	
	public void IntroFinished() {
		introFinished = true;
		if( connected ) {
			photonView.RPC("RPCSkipIntro", PhotonTargets.Others );
		}

		waitingForPlayerLoad = false; //skip the intro anim on client
	}

	[RPC]
	public void RPCSkipIntro() {
		Debug.Log("NETWORK SKIP INTRO");
		introFinished = true;		
		LevelSpecifics.instance.SendMessage("SkipIntro");

		NNChat.instance.Close();
	}
	#endregion Intro

	#region master
	/// <summary>
	/// The ID check turns repeat calls for the same master into no-ops, since
	/// OnPhotonPlayerDisconnected also calls this when the master leaves. If this client took over,
	/// it recounts enemies, stops waiting on loads, claims owner and informs the wave generator;
	/// the message and sound are skipped when the previous master ID is 0.
	/// </summary>
	public void OnMasterClientSwitched( PhotonPlayer newMaster ) {
		if( newMaster.ID != masterID ) {
			oldMasterID = masterID;

			if( isMaster ) {	
				Level.instance.RecalculateEnemyCount();	//wave generator gets this from level
				waitingForPlayerLoad = false;
				masterChanged = true;
				
				Hashtable prop = new Hashtable();
				prop["owner"] = WebSocial.instance.localUser.userName;	//coop room list gets this from photon status
				PhotonNetwork.room.SetCustomProperties( prop );
				
				if( oldMasterID != 0 ) {
					AddNetworkMessage("You are now The Boss.");
					AudioSource.PlayClipAtPoint(newMasterSound, Vector3.zero );
				}


				if( WaveGenerator.instance ) {
					WaveGenerator.instance.OnNewMaster();
				}
			}

			masterID = newMaster.ID;
			ChatManager.instance.UpdatePlayers();
		}



	}

	#endregion master
	
	/// <summary>
	/// The master appends the new name to playerNames, which already ends in '|', so '|ann|'
	/// becomes '|ann|bob|'. While a level is running, it also streams the world to the newcomer
	/// through SendLevelState. Each peer adds a system chat line.
	/// </summary>
	public void OnPhotonPlayerConnected(PhotonPlayer otherPlayer ) {


		if( isMaster ) {			
			string names = (string)PhotonNetwork.room.customProperties["playerNames"];
			if( !names.Contains( "|" + otherPlayer.name + "|" )) {
				names += otherPlayer.name + "|";
				
				PhotonNetwork.room.customProperties["playerNames"] = names;
				PhotonNetwork.room.SetCustomProperties( PhotonNetwork.room.customProperties );
			}

			if( Level.instance && !Level.instance.Ended() ) {
				StartCoroutine( SendLevelState( otherPlayer ));
			}

			Debug.Log( "OTHER: " + otherPlayer + " view: " + photonView );
		}
		







		
		AudioSource.PlayClipAtPoint(connectedSound, Vector3.zero );
		
		NetworkChat netChat = new NetworkChat();
		netChat.sender = null;
		netChat.message = otherPlayer.name + " connected";
		netChat.time = time;
		netChat.senderName = string.Empty;
		chatMessages.Add( netChat );
		
		ChatManager.instance.UpdatePlayers();
		GameGUIManager.instance.UpdatePlayers();
	}

	/// <summary>
	/// The master's snapshot of the level for one joiner. It sends gold and score, recreates the
	/// other players and sorts pickups, stats, plants, damaged turrets and deployables into
	/// parallel arrays. View IDs of recycled objects that are not runtime scene views are collected
	/// for removal. Two bulk RPCs follow, then per-object state, waves, stage start, dialogues and
	/// missions.
	/// </summary>
	public IEnumerator SendLevelState( PhotonPlayer otherPlayer ) {
		PhotonNetwork.sendRateOnSerialize = 2;
		
		Debug.Log("SENDING LEVEL STATE");
		
		photonView.RPC( "RPCGoldChange", otherPlayer, Level.instance.gold );
		photonView.RPC( "RPCScoreChange", otherPlayer, Level.instance.score );
		
		//BUILD ALL PLAYERS
		foreach( Player p in Player.players ) {
			// The joiner's own Player is skipped.
			if( p && p.photonView && p.photonView.owner != null && p.photonView.owner != otherPlayer ) {
				photonView.RPC ("RPCCreatePlayer", otherPlayer, p.transform.position, p.transform.rotation, p.photonView.viewID );
				p.SendMessage("SendNetworkState", otherPlayer, SendMessageOptions.DontRequireReceiver );
			}
		}
		
		List<int> recycleMe = new List<int>();
		
		//build all a our pickups
		
		List<int> seedIDs = new List<int>();
		List<Vector3> seedPositions = new List<Vector3>();
		List<int> resourceIDs = new List<int>();
		List<Vector3> resourcePositions = new List<Vector3>();
		List<int> fruitIDs = new List<int>();
		List<Vector3> fruitPositions = new List<Vector3>();
		List<int> scoreIDs = new List<int>();
		List<Vector3> scorePositions = new List<Vector3>();
		List<int> scoreValues = new List<int>();
		
		foreach( Pickup p in Pickup.allPickups ) {

			if( !p) {
			} else if( p.photonView ) {



				// A recycled object is sent only as an ID to recycle, and runtime scene views are
				// left out of recycleMe.
				if( RecycleManager.instance.IsRecycled( p.gameObject ) ) {
					
					if( !p.photonView.runtimeSceneView ) {
						recycleMe.Add( p.photonView.viewID );
					}
				} else if( p.isSeed ) {
					seedIDs.Add( p.photonView.viewID );
					seedPositions.Add( p.transform.position );
				} else if( p.isResource ) {
					resourceIDs.Add ( p.photonView.viewID );
					resourcePositions.Add( p.transform.position );
				} else if( p.isScore ) {					
					scoreIDs.Add( p.photonView.viewID );
					scorePositions.Add( p.transform.position );
					scoreValues.Add( p.scoreValue );
				} else {
					//should be fruit only
					fruitIDs.Add ( p.photonView.viewID );
					fruitPositions.Add( p.transform.position );
				}
			}
		}
		
		
		//build all turrets
		
		List<int> statsIDs = new List<int>();
		List<string> statsTypes = new List<string>();
		List<Vector3> statsPositions = new List<Vector3>();
		List<Quaternion> statsRotations = new List<Quaternion>();
		
		List<int> turretIDs = new List<int>();
		List<string> turretTypes = new List<string>();
		List<Vector3> turretPositions = new List<Vector3>();
		List<Quaternion> turretRotations = new List<Quaternion>();
		List<int> turretBaseIDs = new List<int>();
		List<int> turretPlayerIDs = new List<int>();
		
		List<Stats> sendState = new List<Stats>();
		
		foreach( Stats stats in Stats.allStats ) {
			if( !stats ) {
			} else if( stats is Player ) {	//this is not possible - isStats does not add player itself
			} else if( stats.photonView ) {			
				if( RecycleManager.instance.IsRecycled( stats.gameObject ) ) {
					
					if( !stats.photonView.runtimeSceneView ) {
						recycleMe.Add( stats.photonView.viewID );
					}
				} else {
					if( stats is TurretAI ) {
						TurretAI turret = stats as TurretAI;
						turretIDs.Add( turret.photonView.viewID );
						turretPositions.Add( turret.transform.position );
						turretRotations.Add( turret.transform.rotation );
						turretTypes.Add( turret.researchName );
						
						// 0 stands for no base or no mounted player; RPCInstantiateTurret only
						// acts on values above 0.
						turretBaseIDs.Add( turret.turretBase ? turret.turretBase.photonView.viewID : 0 );
						turretPlayerIDs.Add( turret.playerMounted ? turret.playerMounted.photonView.viewID : 0 );
					} else {
						
						//randoms.
						
						statsIDs.Add( stats.photonView.viewID );
						statsPositions.Add( stats.transform.position );
						statsRotations.Add( stats.transform.rotation );
						statsTypes.Add( stats.baseName );				
					}
					
					//send each object individually too
					
					sendState.Add( stats );
				}
			}
		}
		
		
		//build all our plants
		List<int> plantViewIDs = new List<int>();
		List<int> plantFieldIDs = new List<int>();
		List<string> plantTypes = new List<string>();
		
		if( Plant.allPlants != null ) {
			foreach( Plant plant in Plant.allPlants ) {
				if( !plant ) {
				} else if( plant.photonView ) {
					if( RecycleManager.instance.IsRecycled( plant.gameObject ) ) {
						
						if( !plant.photonView.runtimeSceneView ) {
							recycleMe.Add( plant.photonView.viewID );
						}
					} else {					
						
						// Plants without a field are not sent, because the receiver needs the
						// field's view to place them.
						if( plant.field ) {
							plantViewIDs.Add( plant.photonView.viewID );
							plantFieldIDs.Add( plant.field.photonView.viewID );
							plantTypes.Add( plant.plantName );
						}
					}
				}
			}
		}
		
		//damaged turerets!
		List<int> damagedTurretIDs = new List<int>();
		List<int> damagedTurretBases = new List<int>();
		List<string> damagedTurretTypes = new List<string>();	//same for the base!
		if( UpgradeItem.upgradeItems != null ) {
			foreach( UpgradeItem item in UpgradeItem.upgradeItems ) {
				if( !item ) {
				} else if( item.photonView ) {			
					if( RecycleManager.instance.IsRecycled( item.gameObject ) ) {
						
						if( !item.photonView.runtimeSceneView ) {
							recycleMe.Add( item.photonView.viewID  );
						}
					} else {			
						if( item.turretBase ) {
							damagedTurretIDs.Add( item.photonView.viewID );
							damagedTurretBases.Add( item.turretBase.photonView.viewID );
							damagedTurretTypes.Add ( item.baseName );
						}
					}
				}
			}
		}
		
		
		List<int> deployedIDs = new List<int>();
		List<string> deployedTypes = new List<string>();
		List<string> deployedFavourites = new List<string>();
		List<Vector3> deployedPositions = new List<Vector3>();
		List<Quaternion> deployedRotations = new List<Quaternion>();
		
		DeployablePersistenceAndLimit[] deployed = FindObjectsOfType(typeof(DeployablePersistenceAndLimit)) as DeployablePersistenceAndLimit[];
		for( int i = 0; i < deployed.Length; i++ ) {			
			// Inactive deployables are skipped entirely, whether recycled or not.
			if( !deployed[i].gameObject.activeInHierarchy ) {
				continue;
			}
			PhotonView view = deployed[i].GetComponent<PhotonView>();				
			if( RecycleManager.instance.IsRecycled( deployed[i].gameObject ) ) {				
				if( !view.runtimeSceneView ) {
					recycleMe.Add( view.viewID );
				}
			} else {				
				string fave = string.Empty;				
				
				// Defence robots send their favouritePlayer and other deployables their deploying
				// player's name; RPCInstantiateDeployed joins it to the type with '@'.
				DeployableDefenceRobot rob = deployed[i].GetComponent<DeployableDefenceRobot>();
				if( rob ) {
					fave = rob.favouritePlayer;
				} else {
					fave = deployed[i].deployingPlayerName;
				}				
				
				deployedIDs.Add( view.viewID );
				deployedTypes.Add( deployed[i].deployableItemName );
				deployedPositions.Add( deployed[i].transform.position );
				deployedRotations.Add( deployed[i].transform.rotation );
				deployedFavourites.Add( fave );
			}
		}
		
		
		//give packages to remove deleted bois
		if( RobotUpgradePickup.allPickups != null ) {
			// Robot upgrade and turret pickups are only sent for removal when recycled; live ones
			// are not recreated by this snapshot.
			foreach( RobotUpgradePickup item in RobotUpgradePickup.allPickups ) {
				if( !item ) {
					
				} else {
					PhotonView view = item.GetComponent<PhotonView>();
					
					if( view && !view.runtimeSceneView && RecycleManager.instance.IsRecycled( item.gameObject ) ) {
						recycleMe.Add( view.viewID );
					}
				}
			}
		}
		//give packages to remove deleted bois
		if( TurretPickup.allPickups != null ) {
			foreach( TurretPickup item in TurretPickup.allPickups ) {
				if( !item ) {
					
				} else {
					PhotonView view = item.GetComponent<PhotonView>();
					
					if( view && !view.runtimeSceneView && RecycleManager.instance.IsRecycled( item.gameObject ) ) {
						recycleMe.Add( view.viewID );
					}
				}
			}
		}
		
		
		
		// Flushes the queued outgoing commands before the large RPC; SendOutgoingCommands returns
		// true while more remain.
		while( PhotonNetwork.networkingPeer.SendOutgoingCommands() ) {}


		// The arrays are parallel within each category and must stay in the same order as
		// RPCLevelState's parameters.
		photonView.RPC( "RPCLevelState", otherPlayer, recycleMe.ToArray(),		//clean up useless photon objects                                                                                                                                                                                                       
		               /* seeds */ seedIDs.ToArray(), seedPositions.ToArray(),
		               /* scoreds */ scoreIDs.ToArray(), scorePositions.ToArray(), scoreValues.ToArray(), 
		               /* fruit */ fruitIDs.ToArray(), fruitPositions.ToArray(), 
		               /* diamords */resourceIDs.ToArray(), resourcePositions.ToArray(),		                                                                                                                                                               
		               /* turrets */ turretIDs.ToArray(), turretTypes.ToArray(), turretBaseIDs.ToArray(), turretPlayerIDs.ToArray(), turretPositions.ToArray(), turretRotations.ToArray(),
		               /* plants */ plantViewIDs.ToArray(), plantFieldIDs.ToArray(), plantTypes.ToArray(),
		               /* damaged turrets */ damagedTurretIDs.ToArray(), damagedTurretBases.ToArray(), damagedTurretTypes.ToArray(),
		               /* deployed */ deployedIDs.ToArray(), deployedTypes.ToArray(), deployedFavourites.ToArray(), deployedPositions.ToArray(), deployedRotations.ToArray()
		               );
		               
		               
		photonView.RPC( "RPCLevelStateStats", otherPlayer, statsIDs.ToArray(), statsTypes.ToArray(), statsPositions.ToArray(), statsRotations.ToArray()
		               );
		               
		// Per-object state follows the bulk RPCs, so the joiner already has the objects it applies
		// to.
		foreach( Stats stats in sendState ) {
			stats.SendMessage("SendNetworkState", otherPlayer, SendMessageOptions.DontRequireReceiver );
		}
		
		//waves generators
		if( WaveGenerator.instance ) {
			WaveGenerator.instance.SendWaveState( otherPlayer );
		}
		if( EndlessWaveGenerator.instance ) {
			EndlessWaveGenerator.instance.SendWaveState( otherPlayer );
		}

		Debug.Log("PLAYER JOINED: "+Level.instance.InProgress());


		// While the level intro is still loading, neither start nor skip is sent here.
		if( !LevelManager.instance.loadingLevelIntro ) {
			Debug.Log("SENDING START STAGE");
			photonView.RPC("RPCStartStage", otherPlayer );
			if( introFinished ) {
				photonView.RPC("RPCSkipIntro", otherPlayer );
			}
		}
		
		//send level specific stuff--------------------
		if( LevelSpecifics.instance ) {
			LevelSpecifics.instance.SendMessage("SendLevelState", otherPlayer, SendMessageOptions.DontRequireReceiver );
		}

		// The keys are wrapped in object[] so the string[] goes as a single RPC argument instead
		// of being taken as the params array itself; the single-string overload receives one key.
		string[] dialoguesPlayed = new List<string>( DialogueManager.instance.playedDialogues.Keys).ToArray();
		if( dialoguesPlayed.Length > 0 ) {
			photonView.RPC( "RPCDialoguesPlayed", otherPlayer, new object[] { dialoguesPlayed } );
		}

		if( Level.instance.fieldsFrozen ) {
			Level.instance.NetworkFreezeFields();
		}


		// Mission state goes out one frame later, after everything above has been queued.
		yield return null;

		MissionManager.instance.NetworkSendMissionState( otherPlayer );

		yield return null;
	}

	[RPC]
	public void RPCDialoguesPlayed( string[] played ) {
		for( int i = 0; i < played.Length; i++ ) {
			DialogueManager.instance.playedDialogues[played[i]] = true;
		}
	}

	[RPC]
	public void RPCDialoguesPlayed( string played ) {
		DialogueManager.instance.playedDialogues[played] = true;
	}

	
	/// <summary>
	/// Applies a joiner's snapshot in this order: recycle stale objects and re-add them to their
	/// master lists, then seeds, score pickups, fruit, resources, deployables, turrets, plants and
	/// damaged turrets, flushing outgoing commands between groups. Each creator skips IDs that
	/// already exist, and a zero force places pickups without a push.
	/// </summary>
	[RPC]
	public void RPCLevelState( int[] recycleMe,                                                                        	
	         /* seeds */ int[] seedIDs, Vector3[] seedPositions,
	         /* scoreds */ int[] scoreIDs, Vector3[] scorePositions, int[] scoreValues, 
	         /* fruit */ int[] fruitIDs, Vector3[] fruitPositions,	
	         /* diamords */ int[] resourceIDs, Vector3[] resourcePositions,
	         /* turrets */ int[] turretIDs, string[] turretTypes, int[] turretBaseIDs, int[] turretPlayerIDs, Vector3[] turretPositions, Quaternion[] turretRotations,
	         /* plants */ int[] plantViewIDs, int[] plantFieldIDs, string[] plantTypes,
	         /* damaged turrets  */int[] damagedTurretIDs, int[] damagedTurretBases, string[] damagedTurretTypes,
	         /* deployed */ int[] deployedIDs, string[] deployedTypes, string[] deployedFavourites, Vector3[] deployedPositions, Quaternion[] deployedRotations
	         ) {
		Debug.Log("Received level state");
		
		//clean up any old objects that are bullshit
		for(int i = 0; i < recycleMe.Length; i++ ) {
			DoRPCRecycleNetwork( recycleMe[i], true );
		}
		
		PhotonNetwork.networkingPeer.SendOutgoingCommands();
		
		
		for( int i = 0; i < seedIDs.Length; i++ ) {
			//give existing seeds
			RPCScatterSeed( seedPositions[i], Vector3.zero , seedIDs[i] );
		}
		for( int i = 0; i < scoreIDs.Length; i++ ) {
			RPCNetworkScorePickup( scorePositions[i], Vector3.zero, scoreIDs[i], scoreValues[i], string.Empty, 0 );
		}
		
		for( int i = 0; i < fruitIDs.Length; i++ ) {
			RPCScatterFruit( fruitPositions[i], Vector3.zero, fruitIDs[i], -1 );
		}
		
		RPCScatterResources( resourcePositions, resourceIDs );

		PhotonNetwork.networkingPeer.SendOutgoingCommands();

		for( int i = 0; i < deployedIDs.Length; i++ ) {
			RPCInstantiateDeployed( deployedTypes[i], deployedPositions[i], deployedRotations[i], deployedIDs[i], deployedFavourites[i] );
		}

		PhotonNetwork.networkingPeer.SendOutgoingCommands();

		
		//send turrets
		for( int i = 0; i < turretIDs.Length; i++ ) {
			// Turrets are built after deployables and before plants; a turret whose base view is
			// not found is logged and stays at its sent pose.
			RPCInstantiateTurret( turretPositions[i], turretRotations[i], turretTypes[i], turretIDs[i], turretBaseIDs[i], turretPlayerIDs[i], true );
		}
		
		PhotonNetwork.networkingPeer.SendOutgoingCommands();
		
		
		//send plants
		for( int i = 0; i < plantViewIDs.Length; i++ ) {
			// A plant whose field view is missing is skipped with a log.
			RPCInstantiatePlant ( plantTypes[i], plantFieldIDs[i], plantViewIDs[i] );
		}
		
		
		PhotonNetwork.networkingPeer.SendOutgoingCommands();


		for( int i = 0; i < damagedTurretIDs.Length; i++ ) {
			RPCInstantiateDamagedTurret( damagedTurretTypes[i], damagedTurretBases[i], damagedTurretIDs[i] );
		}
		PhotonNetwork.networkingPeer.SendOutgoingCommands();
	}
	
	
	/// <summary>
	/// Creates the generic stats objects; this RPC is sent after RPCLevelState.
	/// </summary>
	[RPC]
	public void RPCLevelStateStats( int[] statsIDs, string[] statsTypes, Vector3[] statsPositions, Quaternion[] statsRotations ) {
		for( int i = 0; i < statsIDs.Length; i++ ) {
			RPCInstantiateStats( statsPositions[i], statsRotations[i], statsTypes[i], statsIDs[i] );
		}
		
		PhotonNetwork.networkingPeer.SendOutgoingCommands();
	}
	
	[RPC]
	public void RPCInstantiateDeployed( string name, Vector3 pos, Quaternion rot, int viewID, string fave ) {
		PhotonView view = PhotonView.Find( viewID );
		if( view != null ) {
			Debug.Log("deployed ID: " + viewID + " already exists");
			return;
		}		

		// The type and favourite are passed together as 'type@favourite', with an empty third
		// argument.
		DeployablePersistenceAndLimit deployed = LevelPersistence.instance.CreateDeployed( name + "@" + fave, viewID, string.Empty );
		deployed.transform.position = pos;		
		deployed.transform.rotation = rot;
	}

	[RPC]
	public void RPCInstantiateDamagedTurret( string baseName, int baseID, int viewID ) {
		
		PhotonView view = PhotonView.Find( viewID );
		if( view != null ) {
			Debug.Log("damaged turret ID: " + viewID + " already exists");
			return;
		}
		
		// A damaged turret needs its base to be present; without it, nothing is created.
		PhotonView baseView = PhotonView.Find( baseID );
		
		if( baseView == null ) {
			Debug.Log("\tCould not find base for id: " + baseID + " to put damaged turret on");
			return;
		}
		
		TurretBase turretBase = baseView.GetComponent<TurretBase>();
		UpgradeItem item = LevelPersistence.instance.CreateDamagedTurret( baseName, viewID );
		
		item.turretBase = turretBase;	
	}



	[RPC]
	public void RPCInstantiatePlant( string baseName, int fieldID, int viewID ) {
		
		PhotonView view = PhotonView.Find( viewID );
		if( view != null ) {
			Debug.Log("plant ID: " + viewID + " already exists");
			return;
		}
		
		PhotonView fieldView = PhotonView.Find( fieldID );
		
		if( fieldView== null ) {
			Debug.Log("\tCould not find field for id: " + fieldID + " to put plant on");
			return;
		}
		
		Plant newPlant = LevelPersistence.instance.CreatePlant( baseName, viewID );
		if( newPlant ) {
			newPlant.field = fieldView.GetComponent<Field>();
		}
	}
	
	[RPC]
	public void RPCInstantiateStats( Vector3 pos, Quaternion rot, string baseName, int viewID ) {
		
		PhotonView view = PhotonView.Find( viewID );
		if( view != null ) {
			Item item = view.GetComponent<Item>();
			
			// An existing view is kept either way; a log is written only when its Item's baseName
			// differs from the requested one.
			if( item && item.baseName != baseName ) {
				Debug.Log("stats ID: " + viewID + " already exists: " + view + " (wanted a " + baseName + ")");
			}
			return;
		}
		
		LevelPersistence.instance.CreateStats( baseName, pos, rot, viewID );
	}

	[RPC]
	public void RPCInstantiateTurret( Vector3 position, Quaternion rot, string resName, int viewID, int baseID, int playerID, bool uselessVariableToForceRPCParamsToAppear ) {
		
		
		
		PhotonView view = PhotonView.Find( viewID );
		if( view != null ) {
			Debug.Log("turret ID: " + viewID + " already exists");
			return;
		}
		
		TurretAI turret = LevelPersistence.instance.CreateTurret( resName, viewID );
		if( turret ) {
			turret.transform.position = position;
			turret.transform.rotation = rot;
			
			// A positive base ID drops the turret onto that base; failing that, a positive player
			// ID makes that player pick it up; with both at 0, it stays at the given pose.
			if( baseID > 0 ) {
				PhotonView baseView = PhotonView.Find( baseID );
				if( baseView ) {
					TurretBase turretBase = baseView.GetComponent<TurretBase>();
					if( turretBase ) {
						turret.Drop( turretBase );
					}
				} else {
					Debug.Log("GOT BASE ID: " + baseID + " but no base!");
				}
			} else if( playerID > 0 ) {
				PhotonView playerView = PhotonView.Find( playerID );
				Player player = playerView ? playerView.GetComponent<Player>() : null;
				
				if( player ) {
					player.Pickup( turret );
				}
			}
		}
	}

	/// <summary>
	/// On receivers, RPCStartStage waits one frame in KickStartStage before clearing
	/// LevelManager.waitForReady.
	/// </summary>
	public void StartStage() {
		photonView.RPC("RPCStartStage", PhotonTargets.Others );
	}

	[RPC]
	public void RPCStartStage() {
		Debug.Log("RECEIVED START STAGE RPC");

		StartCoroutine( KickStartStage() );
	}	

	IEnumerator KickStartStage() {
		yield return null;
		LevelManager.instance.waitForReady = false;
	}



	/// <summary>
	/// Replaces the scene's local Player with a networked one. It allocates a view ID, destroys the
	/// old Player.me, instantiates networkPlayerPrefab at the same pose and registers it as
	/// Player.me. It then reapplies customisation, points the camera at it and tells the others to
	/// build a copy with the same view ID.
	/// </summary>
	public void CreateNetworkPlayer() {

		int viewID = PhotonNetwork.AllocateViewID();
		Debug.Log("CREATE NETWORK PLAYER FOR ME, ALLOCATE: " + viewID );

		Vector3 position = Player.me.transform.position;
		Quaternion rot = Player.me.transform.rotation;
		
		Player.players.Remove( Player.me );
		Destroy( Player.me.gameObject );
		
		Player p = Instantiate( networkPlayerPrefab, position, rot ) as Player;
		
		p.photonView.viewID = viewID;
		Player.me = p;
		
		p.name = p.name + " NETWORK PLAYER - ME (" + p.photonView.owner.ID + " - " + p.photonView.owner.customProperties["name"] + ")";
		
		Player.players.Add( p );
		
		CustomiseManager.instance.LoadCustomisation();
		
		MouseOrbitAndZoomCamera.instance.target = p.cameraTarget;
		
		
		
		
		photonView.RPC ("RPCCreatePlayer", PhotonTargets.Others, position, rot, viewID );		
		GameGUIManager.instance.UpdatePlayers();
	}
	
	[RPC]
	public void RPCCreatePlayer( Vector3 pos, Quaternion rot, int viewID, PhotonMessageInfo info ) {
		
		//get photon player
		int pnID = viewID / PhotonNetwork.MAX_VIEW_IDS;
		// View IDs are allocated in blocks of MAX_VIEW_IDS per player, so integer division gives
		// the owner's player ID; with a block of 1000, view 2005 belongs to player 2. Unknown
		// players and views that already exist are ignored.
		PhotonPlayer player = PhotonPlayer.Find( pnID );
		if( player == null ) {
			return;
		}
		
		PhotonView existing = PhotonView.Find(viewID);
		if( existing ) {
			Debug.Log("VIEW " + viewID + " already exists");
			return;
		}
		
		Player p = Instantiate( networkPlayerPrefab, pos, rot ) as Player;
		
		p.photonView.viewID = viewID;
		p.isLocal = false;
		p.showHealthBarAtFull = true;
		
		p.name = p.name + " " + player.customProperties["name"] + " NETWORK PLAYER (" + player.ID + ")";
		
		Player.players.Add( p );
		
		
		// An empty colour or decal property falls back to the default; a non-empty one is looked
		// up by name.
		string spiderCol = (string)player.customProperties["spiderColour"];
		if( spiderCol != string.Empty ) {
			CustomiseManager.SpiderColour colour = CustomiseManager.instance.GetSpiderColour( spiderCol );
			
			p.SetSpiderColour( colour.color );
		} else {
			p.SetSpiderColour( CustomiseManager.instance.GetDefaultColour() );
		}
		
		string spiderDecal = (string)player.customProperties["spiderDecal"];
		if( spiderDecal != string.Empty ) {
			CustomiseManager.SpiderDecal decal = CustomiseManager.instance.GetSpiderDecal( spiderDecal );
			
			p.SetSpiderDecal( decal.tex );
		} else {
			p.SetSpiderDecal( CustomiseManager.instance.GetDefaultDecal() );
		}
		
		if( player.customProperties.ContainsKey("clothing") ) {
			p.SetClothing( CustomiseManager.instance.GetClothing( (string)player.customProperties["clothing"]) );
		}
		
		// Only the master matches the sender's name against disconnectedPlayers. A match restores
		// the returning player; otherwise pets are created fresh.
		if( isMaster ) {
			bool reconnect = false;
			
			for( int i =0; i < disconnectedPlayers.Count; i++ ) {
				
				if( disconnectedPlayers[i] != null && disconnectedPlayers[i].name != string.Empty && disconnectedPlayers[i].name == info.sender.name ) {
					reconnect = true;
					ReconnectPlayer( info.sender, disconnectedPlayers[i], p );					
					break;
				}
			}
			
			if( !reconnect ) {
				Debug.Log("not a reconnect, creating pets");
				p.CreatePets();
			}
		}

		// Once the level has started and a shop exists, the new avatar is beamed in through
		// CollectionBeam.
		if( !GlobalGameEventListener.instance.levelStarted ) {
			
		} else if( Shop.instance ) {
			//full teleport to players newly joined.
			Shop.instance.CollectionBeam( p.transform );
		}
		
		// Avatars wake at once when the intro is over or the level is not a game level.
		if( introFinished || Level.instance.isNonGameLevel ) {
			p.thirdPerson.Wakeup();
		}
		
		GameGUIManager.instance.UpdatePlayers();
	}
	
	/// <summary>
	/// The master's restore of a returning player. It drops the record, restores armour through the
	/// shop, recreates the carried turret by research name and the rail with its mini-turrets,
	/// retethers robots and rechecks deployables. It then recreates pets and tells the others
	/// through RPCReconnectPlayer, passing the new turret's view ID, or 0 when there is none.
	/// </summary>
	public void ReconnectPlayer( PhotonPlayer p, DisconnectedPlayer d, Player player ) {
		
		
		Debug.Log("Player reconnected: " + d.name + " with turret: " + d.turret );
		
		//remove them from dc list
		disconnectedPlayers.Remove( d );
		
		
		
		transform.position = d.position;		//in case return to ship stuff
		
		int mountTurretID = 0;
		if( Shop.instance ) {
			Shop.instance.CollectSpiderArmour( d.armour, player );
			
			if( d.turret != string.Empty ) {
				//create turret
				
				for( int i = 0; i < LevelPersistence.instance.turrets.Length; i++ ) {
					TurretAI ti = LevelPersistence.instance.turrets[i];
					
					if( ti.researchName == d.turret ) {
						
						Debug.Log("MASTER CREATING A NEW: " + d.turret );
						
						GameObject turret = RecycleManager.instance.InstantiateGameObject( ti.gameObject, Vector3.zero, Quaternion.identity );
						
						
						TurretAI turretAI = turret.GetComponent<TurretAI>();
						
						turretAI.voiceAudio.enabled = false; //disable network sends for existing bois - they're saying surrr
						player.Pickup( turretAI );
						turretAI.voiceAudio.enabled = true;
						
						mountTurretID = turretAI.photonView.viewID;
						
						break;
					}
				}
			}
			
			
			Debug.Log("reconnecting rail: " + d.rail + " turrets: " + d.railturrets );
			if( d.rail ) {
				Shop.instance.CollectRail( 1, player );
				
				// railturrets starts with ';', so Split yields an empty first entry. The loop
				// starts at 1 and uses slot i-1, so ';a;b' puts a in slot 0 and b in slot 1; empty
				// names are skipped.
				string[] turretsOnRail = d.railturrets.Split(';');
				for( int i = 1; i < turretsOnRail.Length; i ++ ) {
					string tname = turretsOnRail[i];
					
					if( tname == string.Empty ) {
						continue;
					}
					
					for( int j = 0; j < LevelPersistence.instance.turrets.Length; j++ ) {
						TurretAI ti = LevelPersistence.instance.turrets[j];
						
						if (ti.researchName == tname) {
							
							GameObject turret = RecycleManager.instance.InstantiateGameObject( ti.gameObject, Vector3.zero, Quaternion.identity );
							
							TurretAI turretAI = turret.GetComponent<TurretAI>();
							
							turretAI.voiceAudio.enabled = false; //disable network sends for existing bois - they're saying surrr
							
							player.AddMiniTurret( turretAI, i - 1 );
							turretAI.voiceAudio.enabled = true;
							
							// Each mini-turret is mirrored on the others with its slot, the
							// player's view ID and the turret's view ID.
							photonView.RPC("RPCReconnectPlayerMiniTurret", PhotonTargets.Others,
								turretsOnRail[i], i - 1, player.photonView.viewID, turretAI.photonView.viewID 
							);
							
							break;
						}
					}
				}
			}
			
			DeployableDefenceRobot[] robots = FindObjectsOfType(typeof(DeployableDefenceRobot)) as DeployableDefenceRobot[];
			for( int i = 0; i < robots.Length; i++ ) {
				robots[i].CheckRetether( player );
			}
			
			DeployablePersistenceAndLimit[] deployables = FindObjectsOfType(typeof(DeployablePersistenceAndLimit)) as DeployablePersistenceAndLimit[];
			for( int i = 0; i < deployables.Length; i++ ) {
				deployables[i].CheckDeployed( player );
			}
		}
		
		
		Debug.Log("Reconnecting pets: " + d.pets);
		player.CreatePets();
		ReconnectPets( player, d.pets );
		
		photonView.RPC("RPCReconnectPlayer", PhotonTargets.Others, d.name, d.position,d.health, d.turret, p.ID, mountTurretID, d.pets);
	}
	
	/// <summary>
	/// Recreates the named mini-turret under the master's view ID on the player's rail; the first
	/// name match ends the search, even when the player view is missing.
	/// </summary>
	[RPC]
	void RPCReconnectPlayerMiniTurret( string tname, int pos, int playerID, int turretID ) {
		for( int j = 0; j < LevelPersistence.instance.turrets.Length; j++ ) {
			TurretAI ti = LevelPersistence.instance.turrets[j];
			
			if (ti.researchName == tname) {
				
				PhotonView playerView = PhotonView.Find( playerID );
				if( playerView ) {
					GameObject turret = (GameObject)RecycleManager.instance.InstantiateGameObject( ti.gameObject, Vector3.zero, Quaternion.identity, turretID );
					
					TurretAI turretAI = turret.GetComponent<TurretAI>();
					
					
					Player player = playerView.GetComponent<Player>();
					turretAI.voiceAudio.enabled = false; //disable network sends for existing bois - they're saying surrr
					player.AddMiniTurret( turretAI, pos );
					turretAI.voiceAudio.enabled = true;
				}
				break;
			}
		}
	}
	
	void ReconnectPets( Player player, string pets ) {
		
	}
	
	/// <summary>
	/// On the returning client, it restores the avatar's position and health. A positive turret
	/// view ID creates the turret on each receiver, but only the returning client picks it up. Each
	/// peer then drops its record with the matching name.
	/// </summary>
	[RPC]
	private void RPCReconnectPlayer(string pname, Vector3 pos, float health, string tname, int playerID, int viewID, string pets) {
		
		if( playerID == PhotonNetwork.player.ID ) {
			
			Player.me.reconnected = true;
			
			Player.me.gameObject.SetActive( true );
			
			Player.me.transform.position = pos;
			Player.me.thirdPerson.StopMoving();
			Player.me.SetHealth( health );
			
			ReconnectPets( Player.me, pets );
		}
		
		if( viewID > 0 ) {
			for( int i = 0; i < LevelPersistence.instance.turrets.Length; i++ ) {
				TurretAI ti = LevelPersistence.instance.turrets[i];
				
				if (ti.researchName == tname) {
					
					GameObject turret = (GameObject)RecycleManager.instance.InstantiateGameObject( ti.gameObject, Vector3.zero, Quaternion.identity, viewID );
					
					if( playerID == PhotonNetwork.player.ID ) {
						TurretAI turretAI = turret.GetComponent<TurretAI>();
						turretAI.voiceAudio.enabled = false; //disable network sends for existing bois - they're saying surrr
						Player.me.Pickup( turretAI );
						turretAI.voiceAudio.enabled = true;
					}
					break;
				}
			}
		}
		
		//god i hate reading this stupid shit.. its killing my code.
		//or my brain.  my neurons.  something.
		//or maybe its lack of sleep
		for( int i =0; i < disconnectedPlayers.Count; i++ ) {
			
			if( disconnectedPlayers[i].name == pname ) {
				disconnectedPlayers.Remove( disconnectedPlayers[i] );
				break;
			}
		}
	}
	
	
	/// <summary>
	/// Handles a departure. It hands over the master role first when the master left, ignores this
	/// client's own ID, then finds the first Player whose view owner is now null. During a level,
	/// that player is recorded and stripped: the master also sells the fruit, scatters the seeds
	/// and refunds and recycles the turret. The matched Player is then removed and destroyed.
	/// </summary>
	public void OnPhotonPlayerDisconnected(PhotonPlayer gone ) {		
		//recycle everything we made but we shouldnt have
		
		if( gone.ID == masterID ) {
			OnMasterClientSwitched( PhotonNetwork.masterClient );
		}


		Debug.Log( "GONE: " + gone + " me: " + PhotonNetwork.player);
		
		if( gone.ID == PhotonNetwork.player.ID ) {
			return;
		}
		
		//find player
		for( int i = 0; i < Player.players.Count; i++ ) {
			
			
			
			Player p = Player.players[i];
			if( p && p.photonView && p.photonView.owner == null ) {
				
				if( Level.instance && Level.instance.InProgress() ) {

					DisconnectedPlayer distPlayer = RecordDisconnectedPlayer( p, gone );


					GameEventManager.instance.OnNetworkPlayerDisconnected(p);
					
					foreach( KeyValuePair<string,PlayerPet> pair in p.pets ) {
						if( pair.Value ) {
							Destroy( pair.Value.gameObject );
						}
					}
					
					if( isMaster ) {
						if( p.fruit.fruitStored > 0 ) {
							p.fruit.SellFruitImmediately();
						}
						
						if( p.seeds.seedStored > 0 ) {
							p.ScatterSeeds( p.seeds.seedStored );
						}
						
						if( p.currentTurret ) {	//destroy turret just because its not fun when you disconnect i forgot.
							if( p.currentTurret.upgrading ) {
								Level.instance.gold += p.currentTurret.upgrade.cost;
							}
							RecycleManager.instance.Recycle( p.currentTurret.gameObject);
						}
					}

					disconnectedPlayers.Add( distPlayer );
					
				}
				
				
				
				Player.players.Remove( p );
				Debug.Log("ZAPPING: " + p );
				Destroy(p.gameObject );


				break;
			}
		}
		
		// When the leaving player's ID equals oldMasterID, its objects and RPCs are left alone.
		// Otherwise the master removes them, which matters because CreateGame turned off automatic
		// cleanup.
		if( gone.ID != oldMasterID ) {
			if( isMaster ) {
				
				PhotonNetwork.DestroyPlayerObjects( gone );
			}
			
			
			if( isMaster ) {
				PhotonNetwork.RemoveRPCs( gone );
			}
		}
		
		if( isMaster ) {
			
			Debug.Log( "Removing " + gone.name + " from the list");
			// Removes '|name|' by replacing it with '|', so removing bob from '|ann|bob|cal|'
			// gives '|ann|cal|'.
			string names = (string)PhotonNetwork.room.customProperties["playerNames"];
			if( names.Contains( "|" + gone.name + "|" )) {
				names = names.Replace( "|" + gone.name + "|", "|" );
				
				PhotonNetwork.room.customProperties["playerNames"] = names;
				PhotonNetwork.room.SetCustomProperties( PhotonNetwork.room.customProperties );
			}
		}
		
		AudioSource.PlayClipAtPoint(connectedSound, Vector3.zero );
		
		AddNetworkMessage(gone.name + " disconnected");
		
		ChatManager.instance.UpdatePlayers();
		GameGUIManager.instance.UpdatePlayers();
	}

	/// <summary>
	/// System chat line with no sender, stamped with network time.
	/// </summary>
	public void AddNetworkMessage( string msg ) {
		NetworkChat chatMsg = new NetworkChat();
		chatMsg.sender = null;
		chatMsg.message = msg;
		chatMsg.time = time;
		chatMsg.senderName = string.Empty;
		chatMessages.Add( chatMsg );
	}

	/// <summary>
	/// Adds the research resource on the other peers only.
	/// </summary>
	public void RemoteAddResource( int amount ) {
		photonView.RPC("RPCAddResource", PhotonTargets.Others, amount );
	}
	[RPC]
	void RPCAddResource( int amount ) {
		ResearchResourceManager.instance.AddResource( amount );
	}

	public static bool connectionFail = false;
	public static string connectionFailMessage = string.Empty;

	/// <summary>
	/// Photon callback for a lost connection. If a scene load was under way, loading is flagged as
	/// stopped and CampaignMap is re-enabled. Then the flags are set and scene 1 is shown; here it
	/// is loaded synchronously.
	/// </summary>
	public void OnConnectionFail( DisconnectCause cause )
	{
        Debug.LogError("CONNECTION FAILED: " + cause);

        if (Application.isLoadingLevel)
		{
			Debug.Log ("connection failed mid-level-load... do something here");
			LevelManager.instance.loadingLevel = false;
			CampaignMap.instance.enabled = true;
		}
		connectionFail = true;
		connecting = false;
		gameInProgress = false;
		
		connectionFailMessage = GetErrorMessage( cause );

		
		if( Application.loadedLevel == 1 ) {
			//back to intro
			IntroScene.instance.enabled = true;
			IntroScene.instance.SendMessage("OnDisconnect");
		} else {
			//back to intro
			Application.LoadLevel(1);
		}


	}




	/// <summary>
	/// Renumbers the local view from oldID to newID; an unknown oldID is logged as an error and
	/// nothing changes.
	/// </summary>
	[RPC]
	public void RPCChangeViewID( int oldID, int newID ) {
		PhotonView view = PhotonView.Find( oldID );
		if( view ) {
			view.viewID = newID;
			Debug.Log("just changed viewID " + oldID + " to " + newID + " owner: " + view.owner );
		} else {
			Debug.LogError("Could not change viewID " + oldID + " to " + newID + " \t- not found");
		}
	}
}
