/*
 * Saves and restores a level's progress as text sections stored in one JSON dictionary under a
 * "challenge-" key in XPlayerPrefs, and logs each save through WebSocial. SaveLevelProgress runs
 * only on the master. It scans the scene for turrets, upgrade items, plants, finished research,
 * deployed items, pickups, spawners, broken tubes, dead gates, and player and shuttle state. Most
 * of these become newline-separated "name@x;y;z" lines, some with a rotation, and a PNG screenshot
 * is written too. LoadLevelProgress reads the dictionary back, matches each positioned line to the
 * nearest free scene object or creates a prefab by name through the Create methods, and sends an
 * RPC so other clients build the same object with the master's view ID. Awake must run first,
 * because it fills the upgrade cost table that the Create and value methods read and records the
 * master that saves are checked against.
 */
using UnityEngine;
using LevelType = LevelSpecifics.LevelType;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

/// <summary>
/// Scene component whose inspector arrays are the prefab catalogues that the Create methods search
/// by name. Awake stores the most recently awakened copy as the static instance.
/// </summary>
public class LevelPersistence : MonoBehaviour
{
	/// <summary>
	/// Backing field for instance; set in Awake and by the lazy scene search.
	/// </summary>
	private static LevelPersistence _instance;
	/// <summary>
	/// Turret prefabs, searched by researchName in CreateTurret and GetPlayerValue; their upgrade
	/// and upgradeAlternate links also build turretCosts in Awake.
	/// </summary>
	public TurretAI[] turrets;
	public Plant[] plants;
	/// <summary>
	/// Matched by baseName in CreateDamagedTurret; null slots are skipped there.
	/// </summary>
	public UpgradeItem[] damagedItems; //jammed weapon, damaged plant
	/// <summary>
	/// Maps a turret's baseName to the summed cost of every turret upgraded to reach it. A turret
	/// that is no other turret's upgrade has no entry.
	/// </summary>
	internal IDictionary<string,int> turretCosts;
	/// <summary>
	/// Master ID captured at Awake or at the last load; SaveLevelProgress refuses to write once the
	/// current master differs.
	/// </summary>
	private int loadedMaster;
	private PhotonView photonView;
	/// <summary>
	/// Latest image from GrabLevelScreenshot, also handed to LevelManager by SaveLevelProgress.
	/// </summary>
	private Texture2D lastScreenshot;
	private Texture2D lastThumbnail;
	public Deployable[] deployables;
	/// <summary>
	/// Deployed-item prefabs matched by deployableItemName in CreateDeployed, which skips null
	/// slots.
	/// </summary>
	public DeployablePersistenceAndLimit[] deployed;
	public RobotUpgradePickup[] pickups;
	/// <summary>
	/// Prefabs searched first by CreateStats, before it falls back to the spawners array.
	/// </summary>
	public Stats[] stats;
	/// <summary>
	/// Prefabs matched by GameObject name in CreateGoop.
	/// </summary>
	public List<GameObject> goopList;
	public Stats[] spawners; // spawners that are persisted (saves have to remove them so they can be rebuilt in the proper place (since they often move around);

	/// <summary>
	/// Returns the stored copy, or searches the scene when none is stored or it was destroyed
	/// (Unity's == null is true for destroyed objects).
	/// </summary>
	public static LevelPersistence instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(LevelPersistence)) as LevelPersistence;
			}
			return _instance;
		}
	}
	/// <summary>
	/// Fills turretCosts in one pass over turrets. Each turret's cost, plus whatever is already
	/// recorded for its own baseName, is stored under the baseName of its upgrade and of its
	/// alternate upgrade. Example: A (cost 100) upgrades to B (cost 150), which upgrades to C. A
	/// stores B=100, then B stores C=150+100=250. The sums are only complete when each turret comes
	/// before its upgrades in the array; if B were processed before A, C would get 150.
	/// </summary>
	void Awake()
	{
		_instance = this;
		turretCosts = new Dictionary<string,int>();
		for (int n = 0;n < turrets.Length;n++)
		{
			TurretAI upgraded = turrets[n].upgrade;
			TurretAI upgradedAlternate = turrets[n].upgradeAlternate;
			int cost = turrets[n].cost;
			if (turretCosts.ContainsKey(turrets[n].baseName))
			{
				cost += turretCosts[turrets[n].baseName];
			}
			if (upgraded)
			{
				turretCosts[upgraded.baseName] = cost;
			}
			if (upgradedAlternate)
			{
				turretCosts[upgradedAlternate.baseName] = cost;
			}
		}
		photonView = GetComponent<PhotonView>();
		// Sets the master baseline that SaveLevelProgress compares against.
		loadedMaster = NetworkManager.instance.masterID;
	}
	/// <summary>
	/// Blanks a stage's arena save both locally and in the WebSocial log, so HasArenaPersistence
	/// then returns false.
	/// </summary>
	public static void ClearArenaPersistence(string stage)
	{
		XPlayerPrefs.SetString("challenge-"+stage+" ARENA",string.Empty);
		WebSocial.instance.LogPersistence(stage+" ARENA",string.Empty);
	}
	/// <summary>
	/// Judged only by whether the stored string is non-empty; the content is not parsed.
	/// </summary>
	public static bool HasArenaPersistence(string stage)
	{
		return (string.IsNullOrEmpty(XPlayerPrefs.GetString("challenge-"+stage+" ARENA",string.Empty)) == false);
	}


	/// <summary>
	/// Full save: every section plus the screenshot.
	/// </summary>
	public void SaveLevelProgress(string key)
	{
		SaveLevelProgress(key, false);
	}

	/// <summary>
	/// Builds each section as a string, then stores the JSON under "challenge-"+key. With secret
	/// set, the position-based sections, gold, shuttle and research are blanked and no screenshot
	/// is taken. Only player, otherPlayers, playerTurret, deployables and extra keep their content.
	/// </summary>
	public void SaveLevelProgress(string key, bool secret)
	{
		// Matches the guard in LoadLevelProgress: only the master writes saves.
		if (NetworkManager.isMaster == false)
		{
			Debug.LogWarning("NOT MASTER - NOT SAVING");
			return;
		}
		// A save is written only by the master recorded at Awake or at the last load; after a
		// handover the call logs and returns without writing.
		if (NetworkManager.instance.masterID != loadedMaster)
		{
			Debug.LogWarning("MASTER CHANGED - NOT SAVING - was "+loadedMaster+" IS "+NetworkManager.instance.masterID);
			return;
		}
		//save turrets
		TurretAI[] allTurrets = FindObjectsOfType(typeof(TurretAI)) as TurretAI[];
		string persistence = string.Empty;
		string playerTurret = string.Empty;
		// Each kept turret becomes "researchName@x;y;z" at its turret base's position, which the
		// loader uses to find the same base again.
		for (int n = 0;n < allTurrets.Length;n++)
		{
			//ignore enemy and non active turrets
			if (allTurrets[n].isEnemy)
			{
				continue;
			}
			if (allTurrets[n].gameObject.activeInHierarchy == false)
			{
				continue;
			}
			// The local player's carried turret goes to its own playerTurret section rather than
			// the positioned list.
			if (allTurrets[n] == Player.me.currentTurret)
			{
				playerTurret = allTurrets[n].researchName;
				continue;
			}
			//ignore mounted turret (player turret)
			if (allTurrets[n].playerMounted || allTurrets[n].turretBase == null)
			{
				continue;
			}
			// The separator goes before every entry except the first, so there is no trailing
			// newline; the loader also skips empty lines.
			if (persistence != string.Empty)
			{
				persistence += "\n";
			}
			Vector3 at = allTurrets[n].turretBase.transform.position;
			persistence += allTurrets[n].researchName+"@"+at.x+";"+at.y+";"+at.z;
		}
		// A carried turret that is mid-upgrade is saved as the turret it is upgrading into.
		if (Player.me.currentTurret && Player.me.currentTurret.upgrading)
		{
			playerTurret = Player.me.currentTurret.upgrade.researchName;
		}
		//save site upgrade items
		UpgradeItem[] allUpgradeItems = FindObjectsOfType(typeof(UpgradeItem)) as UpgradeItem[];
		string damagedupgrades = string.Empty;
		// Every active UpgradeItem is saved by baseName at its own position; the loader matches it
		// to a TurretBase within 1 unit.
		for (int n = 0;n < allUpgradeItems.Length;n++)
		{
			if (allUpgradeItems[n].gameObject.activeInHierarchy == false)
			{
				continue;
			}
			if (damagedupgrades != string.Empty)
			{
				damagedupgrades += "\n";
			}
			Vector3 off = allUpgradeItems[n].transform.position;
			damagedupgrades += allUpgradeItems[n].baseName+"@"+off.x+";"+off.y+";"+off.z;
		}

		//plants
		Plant[] allPlants = FindObjectsOfType(typeof(Plant)) as Plant[];
		string plantPersistence = string.Empty;
		// Plants are saved at their field's position, so the loader can find the field and regrow
		// the plant there.
		for (int n = 0;n < allPlants.Length;n++)
		{
			if (allPlants[n].gameObject.activeInHierarchy == false)
			{
				continue;
			}
			// The separator is added before the dead-plant check, so a skipped plant can leave an
			// empty line; the loader's empty-line skip absorbs it.
			if (plantPersistence != string.Empty)
			{
				plantPersistence += "\n";
			}
			//ignore dead plants - only remember the field 
			if (allPlants[n].field == null)
			{
				continue;
			}
			Vector3 off = allPlants[n].field.transform.position;
			plantPersistence += allPlants[n].plantName+"@"+off.x+";"+off.y+";"+off.z;
		}


		//research 
		ResearchItem[] allResearchItems = FindObjectsOfType(typeof(ResearchItem)) as ResearchItem[];
		string researchPersistence = string.Empty;
		// Only finished research is kept, by baseName with no position, and it goes under the
		// "cratesOpened" key.
		for (int n = 0;n < allResearchItems.Length;n++)
		{
			ResearchItem rr = allResearchItems[n].GetComponent<ResearchItem>();
			if (rr.researchDone)
			{
				if (researchPersistence != string.Empty)
				{
					researchPersistence += "\n";
				}
				researchPersistence += rr.baseName;
			}
		}

		//deployables 
		string deployablePersistence = string.Empty;
		// Held deployables come from the local player's inventory and are saved as bare baseNames,
		// one per line.
		List<Deployable> deps = Player.me.deployables.GetAllDeployables();
		for (int n = 0;n < deps.Count;n++)
		{
			if (deployablePersistence != string.Empty)
			{
				deployablePersistence += "\n";
			}
			deployablePersistence += deps[n].baseName;
		}

		//deployeds 
		string deployedPersistence = string.Empty;
		DeployablePersistenceAndLimit[] allDeployed = FindObjectsOfType(typeof(DeployablePersistenceAndLimit)) as DeployablePersistenceAndLimit[];
		// Each line is "name@x;y;z@qx;qy;qz;qw@playerName"; CreateDeployed later reads the owner
		// from the last '@' field.
		for (int n = 0;n < allDeployed.Length;n++)
		{
			if (allDeployed[n].gameObject.activeInHierarchy == false)
			{
				continue;
			}
			Vector3 off = allDeployed[n].transform.position;
			Quaternion rot = allDeployed[n].transform.rotation;
			if (deployedPersistence != string.Empty)
			{
				deployedPersistence += "\n";
			}
			deployedPersistence += allDeployed[n].deployableItemName+"@"+off.x+";"+off.y+";"+off.z+"@"+rot.x+";"+rot.y+";"+rot.z+";"+rot.w;
			deployedPersistence += "@"+allDeployed[n].deployingPlayerName;
		}


		//pickups
		string pickupPersistence = string.Empty;
		RobotUpgradePickup[] allPickups = FindObjectsOfType(typeof(RobotUpgradePickup)) as RobotUpgradePickup[];
		// Same position-and-rotation format as deployed items, without an owner field.
		for (int n = 0;n < allPickups.Length;n++)
		{
			if (allPickups[n].gameObject.activeInHierarchy == false)
			{
				continue;
			}
			Vector3 off = allPickups[n].transform.position;
			Quaternion rot = allPickups[n].transform.rotation;
			if (pickupPersistence != string.Empty)
			{
				pickupPersistence += "\n";
			}
			pickupPersistence += allPickups[n].baseName+"@"+off.x+";"+off.y+";"+off.z+"@"+rot.x+";"+rot.y+";"+rot.z+";"+rot.w;
		}

		//spawners
		string spawnerPersistence = string.Empty;
		Spawner[] allSpawners = FindObjectsOfType(typeof(Spawner)) as Spawner[];
		// Spawners are saved by their Stats baseName with position and rotation. Spawners without
		// Stats are skipped, and so are those that are also turrets or plants on a field.
		for (int n = 0;n < allSpawners.Length;n++)
		{
			if (allSpawners[n].gameObject.activeInHierarchy == false)
			{
				continue;
			}
			Vector3 off = allSpawners[n].transform.position;
			Quaternion rot = allSpawners[n].transform.rotation;
			Stats ss = allSpawners[n].GetComponent<Stats>();
			if (ss == null)
			{
				continue;
			}
			//ignore packagers 
			TurretAI packager = allSpawners[n].GetComponent<TurretAI>();
			if (packager)
			{
				continue;
			}
			//ignore self growing plants 
			Plant pl = allSpawners[n].GetComponent<Plant>();
			if (pl && pl.field)
			{
				continue;
			}
			if (spawnerPersistence != string.Empty)
			{
				spawnerPersistence += "\n";
			}
			// CreateSpawner later matches this baseName against the spawners array.
			spawnerPersistence += ss.baseName+"@"+off.x+";"+off.y+";"+off.z+"@"+rot.x+";"+rot.y+";"+rot.z+";"+rot.w;
		}

		//player armour persistence
		string playerPersistence = "armour:"+Player.me.armourLevel;
		if (Player.me.multiTurret > 0)
		{
			playerPersistence += "|rail:";
			for (int n = 0;n < Player.me.multiTurrets.Length;n++)
			{
				if (Player.me.multiTurrets[n])
				{
					playerPersistence += ";"+Player.me.multiTurrets[n].researchName;
				}
			}
		}

		//players connected
		string otherPlayersPersistence = string.Empty; 
		// One line per other present player: "name:N|turret:R|armour:A" plus an optional rail
		// list. A '|' inside a name is replaced with "__PIPE__" so it cannot split the fields.
		for (int n = 0;n < Player.players.Count;n++)
		{
			Player player = Player.players[n];
			if (player && player != Player.me)
			{
				string nameEsc = player.playerName.Replace("|","__PIPE__");
				if (otherPlayersPersistence != string.Empty)
				{
					otherPlayersPersistence += "\n";
				}
				otherPlayersPersistence += "name:"+nameEsc+"|turret:"+(player.currentTurret?player.currentTurret.researchName:string.Empty)+"|armour:"+player.armourLevel;
				if (player.multiTurret > 0)
				{
					otherPlayersPersistence += "|rail:";
					for (int m = 0;m < player.multiTurrets.Length;m++)
					{
						if (player.multiTurrets[m])
						{
							otherPlayersPersistence += ";"+player.multiTurrets[m].researchName;
						}
					}
				}
			}
		}
		//players who are no longer present 
		if (NetworkManager.connected)
		{
			// Players who left keep a line as well, built from their recorded armour and rail
			// text. railturrets already has the leading-';' form and is written back unchanged.
			for (int n = 0;n < NetworkManager.disconnectedPlayers.Count;n++)
			{
				NetworkManager.DisconnectedPlayer dp = NetworkManager.disconnectedPlayers[n];
				string nameEsc = dp.name.Replace("|","__PIPE__");
				if (otherPlayersPersistence != string.Empty)
				{
					otherPlayersPersistence += "\n";
				}
				otherPlayersPersistence += "name:"+nameEsc+"|armour:"+dp.armour;
				if (dp.rail)
				{
					otherPlayersPersistence += "|rail:"+dp.railturrets;
				}
			}
		}
		//monstertubes 
		string monsterTubesPersistence = string.Empty;
		// Only dead tubes are saved, by position; the loader breaks the nearest tube again.
		MonsterTube[] allMonsterTubes = FindObjectsOfType(typeof(MonsterTube)) as MonsterTube[];
		for (int n = 0;n < allMonsterTubes.Length;n++)
		{
			if (allMonsterTubes[n] && allMonsterTubes[n].dead)
			{
				if (monsterTubesPersistence != string.Empty)
				{
					monsterTubesPersistence += "\n";
				}
				Vector3 off = allMonsterTubes[n].transform.position;
				monsterTubesPersistence += allMonsterTubes[n].baseName+"@"+off.x+";"+off.y+";"+off.z;
			}
		}
		//gates  
		string gatesPersistence = string.Empty;
		// Only gates whose Stats are dead are saved, by layerName and position; the loader
		// recycles the nearest gate.
		Gate[] allGates = GateManager.instance.GetAllGates();
		for (int n = 0;n < allGates.Length;n++)
		{
			if (allGates[n])
			{
				Stats stat = allGates[n].GetComponent<Stats>();
				if (stat && stat.dead)
				{
					if (gatesPersistence != string.Empty)
					{
						gatesPersistence += "\n";
					}
					Vector3 off = allGates[n].transform.position;
					gatesPersistence += allGates[n].layerName+"@"+off.x+";"+off.y+";"+off.z;
				}
			}
		}

		//shuttle persistence 
		string shuttlePersistence = string.Empty;
		// Each level is written only when above zero. Armour comes first with a trailing newline,
		// and later entries start with one, so armour 2 and repair 1 give "armour:2\n\nrepair:1".
		// The loader skips the empty line between them.
		if (Shuttle.instance.armourLevel > 0)
		{
			shuttlePersistence = "armour:"+Shuttle.instance.armourLevel+"\n"+shuttlePersistence;
		}
		if (Shuttle.instance.boosterLevel > 0)
		{
			shuttlePersistence += "\nbliss:"+Shuttle.instance.boosterLevel;
		}
		if (Shuttle.instance.repairLevel > 0)
		{
			shuttlePersistence += "\nrepair:"+Shuttle.instance.repairLevel;
		}

		//gold 
		string goldPersistence = string.Empty+Level.instance.gold;


		if (secret)
		{
			string empty = string.Empty;
			monsterTubesPersistence = empty;
			gatesPersistence = empty;
			goldPersistence = empty;
			pickupPersistence = empty;
			deployedPersistence = empty;
			plantPersistence = empty;
			spawnerPersistence = empty;
			damagedupgrades = empty;
			persistence = empty;
			shuttlePersistence = empty;
			researchPersistence = empty;
		}


		//level screenshot 
		if (secret == false)
		{
			// The screenshot is kept on LevelManager and written to disk under the same key that
			// GetScreenshot looks up.
			GrabLevelScreenshot();
			LevelManager.instance.lastLevelScreenshot = lastScreenshot;
			SaveLevelScreenshot(lastScreenshot, key);
		}

		// These key names are the ones LoadLevelProgress reads back with TryGetValue.
		IDictionary<string,string> json = new Dictionary<string,string>();
		json["cratesOpened"] = researchPersistence;
		json["player"] = playerPersistence;
		json["otherPlayers"] = otherPlayersPersistence;
		json["shuttle"] = shuttlePersistence;
		json["turrets"] = persistence;
		json["damagedTurrets"] = damagedupgrades;
		json["spawners"] = spawnerPersistence;
		json["playerTurret"] = playerTurret;
		json["plants"] = plantPersistence;
		json["deployables"] = deployablePersistence;
		json["deployed"] = deployedPersistence;
		json["gold"] = goldPersistence;
		json["pickups"] = pickupPersistence;
		json["monsterTubes"] = monsterTubesPersistence;
		json["gates"] = gatesPersistence;
		// Extra data lives in its own "challenge-extra-"+key entry and is copied into each save;
		// the loader hands it to LevelSpecifics.
		json["extra"] = XPlayerPrefs.GetString("challenge-extra-"+key,string.Empty);

		string saveString = JSON.Encode(json);
		// Stored locally under the prefixed key and logged through WebSocial under the bare key.
		XPlayerPrefs.SetString("challenge-"+key,saveString);
		WebSocial.instance.LogPersistence(key,saveString);
	}


	/// <summary>
	/// Encodes the texture as PNG and writes it to persistence-&lt;key&gt;.png in a fixed folder
	/// under local application data, turning spaces in the key into underscores. The folder is
	/// created if missing. Any exception, including one from a null texture, is logged and
	/// swallowed.
	/// </summary>
	public static void SaveLevelScreenshot(Texture2D screenShot, string key)
	{
		try
		{
			//save to mcdroid only (no need to take front camera shot for level)
			byte[] bytes = screenShot.EncodeToPNG();
			string path = string.Empty;
			path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +"/McDROID"; 

			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			string fp = path+"/persistence-"+key.Replace(" ","_")+".png";
			Debug.Log("WRiting to "+fp);
			File.WriteAllBytes(fp, bytes);
		}
		catch (Exception exc)
		{
			Debug.LogError("Error taking screenshot: "+exc);
		}
	}
	/// <summary>
	/// Reads the file written by SaveLevelScreenshot. NIGHTMARE levels first append " CHALLENGE" to
	/// the key, so "Cave" becomes persistence-Cave_CHALLENGE.png. Returns null when the file does
	/// not exist.
	/// </summary>
	public static Texture2D GetScreenshot(string key, LevelType levelType)
	{
		string path = string.Empty;
		path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)+"/McDROID"; 
		if (levelType == LevelType.NIGHTMARE)
		{
			key += " CHALLENGE";
		}
		string fp = path+"/persistence-"+key.Replace(" ","_")+".png"; 
		if (File.Exists(fp))
		{
			byte[] bytes = File.ReadAllBytes(fp);
			// LoadImage resizes this 1x1 placeholder to the PNG's own size.
			Texture2D shot = new Texture2D(1,1);
			shot.LoadImage(bytes);

			return shot;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Renders the orbit camera once into a 512x288 temporary texture with a 24-bit depth buffer
	/// while the GUI is hidden, then copies the result into an RGB24 texture. The camera component
	/// and its GameObject are switched on only for the render and restored to their earlier states
	/// afterwards.
	/// </summary>
	private void GrabLevelScreenshot()
	{
		Debug.Log("GRAB LEVEL SCREENSHOT");
		Camera camera = MouseOrbitAndZoomCamera.instance.camera;
		bool oldState = camera.enabled;
		bool oldObjectState = camera.gameObject.activeInHierarchy;
		if (oldState == false)
		{
			camera.enabled = true;
		}
		if (oldObjectState == false)
		{
			camera.gameObject.SetActive(true);
		}
		int width = 512*1;
		int height = 288*1;
		
		GameGUIManager.instance.hideGUI = true;
		RenderTexture rt = RenderTexture.GetTemporary(width, height,24);
		// ReadPixels copies from the active render texture, so this must be set before the read
		// below.
		RenderTexture.active = rt;
		camera.targetTexture = rt;
		camera.Render ();
		
		Texture2D imageOverview = new Texture2D(width, height, TextureFormat.RGB24, false);
		imageOverview.ReadPixels(new Rect(0, 0, width, height), 0, 0);
		imageOverview.Apply();
		rt.DiscardContents();
		Destroy(rt);
		// Detaching the target texture lets the camera draw to the screen again.
		camera.targetTexture = null;
		RenderTexture.active = null; // added to avoid errors 
		if (oldState == false)
		{
			camera.enabled = false;
		}
		if (oldObjectState == false)
		{
			camera.gameObject.SetActive(false);
		}
		GameGUIManager.instance.hideGUI = false;
		lastScreenshot = imageOverview;
		
		// The same texture is also passed on to NNSnapshot.
		NNSnapshot.instance.TakePhoto(imageOverview);
	}

	/// <summary>
	/// Returns the texture's PNG bytes as a Base64 string.
	/// </summary>
	public static string GetBase64EncodedPNG(Texture2D thumbnail)
	{
		byte[] bytes = thumbnail.EncodeToPNG();
		return Convert.ToBase64String(bytes);
	}

	/// <summary>
	/// Destroys every turret, deployed item, pickup, research item, upgrade item, plant and spawner
	/// in the scene so a load can rebuild them. LoadLevelProgress calls it only when
	/// selfPersistence is set. Unity's Destroy takes effect at the end of the frame, not
	/// immediately.
	/// </summary>
	private void ClearExistingObjects()
	{
		//remove existing turrets
		TurretAI[] allTurrets = FindObjectsOfType(typeof(TurretAI)) as TurretAI[];
		for (int n = 0;n < allTurrets.Length;n++)
		{
			if (allTurrets[n].gameObject)
			{
				Destroy(allTurrets[n].gameObject);
			}
		}
		DeployablePersistenceAndLimit[] dps = FindObjectsOfType(typeof(DeployablePersistenceAndLimit)) as DeployablePersistenceAndLimit[];
		for (int n = 0;n < dps.Length;n++)
		{
			if (dps[n].gameObject)
			{
				Destroy(dps[n].gameObject);
			}
		}
		RobotUpgradePickup[] pickups = FindObjectsOfType(typeof(RobotUpgradePickup)) as RobotUpgradePickup[];
		for (int n = 0;n < pickups.Length;n++)
		{
			if (pickups[n].gameObject)
			{
				Destroy(pickups[n].gameObject);
			}
		}
		//research persistence
		ResearchItem[] researchItems = FindObjectsOfType(typeof(ResearchItem)) as ResearchItem[];
		for (int n = 0;n < researchItems.Length;n++)
		{
			if (researchItems[n].gameObject)
			{
				Destroy(researchItems[n].gameObject);
			}
		}
		//damaged turrets
		UpgradeItem[] damaged = FindObjectsOfType(typeof(UpgradeItem)) as UpgradeItem[];
		for (int n = 0;n < damaged.Length;n++)
		{
			if (damaged[n].gameObject)
			{
				Destroy(damaged[n].gameObject);
			}
		}
		//plants
		Plant[] plants = FindObjectsOfType(typeof(Plant)) as Plant[];
		for (int n = 0;n < plants.Length;n++)
		{
			if (plants[n].gameObject)
			{
				Destroy(plants[n].gameObject);
			}
		}

		Spawner[] spawners = FindObjectsOfType(typeof(Spawner)) as Spawner[];
		for (int n = 0;n < spawners.Length;n++)
		{
			if (spawners[n].gameObject)
			{
				Destroy(spawners[n].gameObject);
			}
		}
	}

	/// <summary>
	/// Master-only. The "challenge-" prefix is added here, so callers pass the same key they gave
	/// SaveLevelProgress. Each section is optional and is applied in the fixed order below. Objects
	/// are created locally with view ID 0, and their resulting view IDs are sent to other clients
	/// in RPCs.
	/// </summary>
	public void LoadLevelProgress(string key, bool selfPersistence = false)
	{
		if (NetworkManager.isMaster == false)
		{
			return; // only master can load persisted data 
		}
		//read from preferences load the state of a level that was started 
		key = "challenge-"+key;
		// Loading resets the master baseline, so this master may save afterwards.
		loadedMaster = NetworkManager.instance.masterID;
		string saveString = XPlayerPrefs.GetString(key,string.Empty);
		if (string.IsNullOrEmpty(saveString))
		{
			return;
		}
		// Values are converted with 'as string', so any value that is not a string becomes null.
		IDictionary<string,object> json = JSON.ParseJSON(saveString);
		//convert to strings 
		IDictionary<string,string> level = new Dictionary<string,string>();
		foreach(KeyValuePair<string,object> kvp in json)
		{
			level[kvp.Key] = kvp.Value as string;
		}
		if (selfPersistence)
		{
			ClearExistingObjects();
		}
		string playerPersistence = string.Empty; //researchLevel @ armour X Y Z
		string persistence = string.Empty; //name @ X Y Z
		string damagedpersistence = string.Empty;
		string spawnerpersistence = string.Empty;
		string plantpersistence = string.Empty;
		string crateOpenedPersistence = string.Empty;
		string otherplayerpersistence = string.Empty;
		string shuttlePersistence = string.Empty;
		string deployablePersistence = string.Empty;
		string deployedPersistence = string.Empty;
		string playerTurretPersistence = string.Empty;
		string goldPersistence = string.Empty;
		string pickupPersistence = string.Empty;
		string monsterTubesPersistence = string.Empty;
		string gatesPersistence = string.Empty;
		
		if (level.TryGetValue("gold",out goldPersistence))
		{
			int goldValue = 0;
			// Unparseable gold text leaves goldValue at 0, which then becomes the level's gold.
			int.TryParse(goldPersistence, out goldValue);
			Level.instance.gold = goldValue;
		}

		if (level.TryGetValue("gates",out gatesPersistence))
		{
			if (gatesPersistence != string.Empty)
			{
				// Each line names a dead gate. Its position is matched to the closest Gate among
				// colliders within 2 units, and that gate is recycled so it stays gone.
				string[] lines = gatesPersistence.Split(new char[]{'\n'});
				for (int n = 0;n < lines.Length;n++)
				{
					if (lines[n] == string.Empty)
					{
						continue;//null line
					}
					Vector3 position = GetVector(lines[n]);
					bool found = false;
					// Only colliders with a rigidbody are considered, and the closest candidate
					// wins; the starting distance of 100 is only a ceiling for this nearest
					// search.
					Collider[] cols = Physics.OverlapSphere(position, 2.0f);
					float distance = 100;
					Gate g = null;
					for (int m = 0;m < cols.Length;m++)
					{
						Rigidbody rbody = cols[m].attachedRigidbody;
						if (!rbody)
						{
							rbody = cols[m].rigidbody;
						}
						if (rbody)
						{
							Gate t = cols[m].attachedRigidbody.gameObject.GetComponent<Gate>();
							if (t)
							{
								float torfoundd = (t.transform.position - position).magnitude;
								if (torfoundd < distance)
								{
									distance = torfoundd;
									g = t;
									found = true;
								}
							}
						}
					}
					if (found)
					{
						RecycleManager.instance.Recycle(g.gameObject);
					}
					else
					{
						Debug.Log("Could not find gate to open: '"+lines[n]+"'");
					}
				}
			}
		}
		if (level.TryGetValue("monsterTubes",out monsterTubesPersistence))
		{
			if (monsterTubesPersistence != string.Empty)
			{
				// Same nearest-match search as for gates, but the matched tube is set broken
				// rather than removed.
				string[] lines = monsterTubesPersistence.Split(new char[]{'\n'});
				for (int n = 0;n < lines.Length;n++)
				{
					if (lines[n] == string.Empty)
					{
						continue;//null line
					}
					Vector3 position = GetVector(lines[n]);
					bool found = false;
					Collider[] cols = Physics.OverlapSphere(position, 2.0f);
					float distance = 100;
					MonsterTube tube = null;
					for (int m = 0;m < cols.Length;m++)
					{
						Rigidbody rbody = cols[m].attachedRigidbody;
						if (!rbody)
						{
							rbody = cols[m].rigidbody;
						}
						if (rbody)
						{
							MonsterTube t = cols[m].attachedRigidbody.gameObject.GetComponent<MonsterTube>();
							if (t)
							{
								float torfoundd = (t.transform.position - position).magnitude;
								if (torfoundd < distance)
								{
									distance = torfoundd;
									tube = t;
									found = true;
								}
							}
						}
					}
					if (found)
					{
						tube.SetBroken();
						if (NetworkManager.connected)
						{
							// Other clients break the same tube by its view ID in
							// RPCSetTubeBroken.
							photonView.RPC("RPCSetTubeBroken",PhotonTargets.Others, tube.photonView.viewID);
						}
					}
					else
					{
						Debug.Log("Could not break monster tube: '"+lines[n]+"'");
					}
				}
			}
		}

		//deployed 
		if (level.TryGetValue("deployed",out deployedPersistence))
		{
			if (deployedPersistence != string.Empty)
			{
				// Deployed items are created rather than matched, then moved to the position and
				// rotation stored in their line.
				string[] lines = deployedPersistence.Split(new char[]{'\n'});
				for (int n = 0;n < lines.Length;n++)
				{
					if (lines[n] == string.Empty)
					{
						continue;//null line
					}
					Vector3 position = GetVector(lines[n]);
					Quaternion rot = GetRotation(lines[n]);
					DeployablePersistenceAndLimit dd = CreateDeployed(lines[n]);
					if (dd)
					{
						dd.transform.position = position;
						dd.transform.rotation = rot; 
						if (NetworkManager.connected)
						{
							PhotonView pv = dd.GetComponent<PhotonView>();
							// The full line is sent so each client parses the position, rotation
							// and owner itself.
							photonView.RPC("RPCCreateDeployed",PhotonTargets.Others, lines[n], pv.viewID, dd.deployingPlayerName); 
						}
					}
				}
			}
		}
		if (level.TryGetValue("turrets",out persistence))
		{
			if (persistence != string.Empty)
			{
				// Each line is placed on the closest TurretBase within 2 units whose turret slot
				// is empty. A base already holding a turret is passed over.
				string[] lines = persistence.Split(new char[]{'\n'});
				for (int n = 0;n < lines.Length;n++)
				{
					if (lines[n] == string.Empty)
					{
						continue;//null line
					}
					Vector3 position = GetVector(lines[n]);
					float distance = 100;
					TurretBase tob = null;
					bool found = false;
					Collider[] cols = Physics.OverlapSphere(position, 2.0f);
					for (int m = 0;m < cols.Length;m++)
					{
						Rigidbody rbody = cols[m].attachedRigidbody;
						if (!rbody)
						{
							rbody = cols[m].rigidbody;
						}
						if (rbody)
						{
							TurretBase t = cols[m].attachedRigidbody.gameObject.GetComponent<TurretBase>();
							if (t)
							{
								if (t.turret == null)
								{
									float torfoundd = (t.transform.position - position).magnitude;
									if (torfoundd < distance)  
									{
										distance = torfoundd;
										tob = t;
										found = true;
									}
								}
							}
						}
					}
					if (found)
					{
						TurretAI tt = CreateTurret(lines[n]);
						if (!tt)
						{
							continue;
						}
						// The turret sits at the base's outplug point when it has one, otherwise
						// at the base itself.
						if (tob.outplugTransform)
						{
							tt.transform.position = tob.outplugTransform.position;
						}
						else
						{
							tt.transform.position = tob.transform.position;
						}
						// The voice is muted now and unmuted by EnableVoice one second later.
						tt.voiceAudio.enabled = false;
						// Linking the base here makes later lines in this loop skip it, so two
						// saved turrets cannot land on the same base.
						tob.turret = tt;
						StartCoroutine(EnableVoice(tt));
						if (NetworkManager.connected)
						{
							photonView.RPC("RPCCreateTurret",PhotonTargets.Others, lines[n], tob.photonView.viewID, tt.photonView.viewID);
						}
						
					}
					else
					{
						Debug.Log("Could not find turret base for: "+lines[n]);
					}
				}
			}
		}
		if (level.TryGetValue("damagedTurrets",out damagedpersistence))
		{

			Debug.Log("DAMAGED: "+damagedpersistence);
			if (damagedpersistence != string.Empty)
			{
				string[] lines = damagedpersistence.Split(new char[]{'\n'});
				for (int n = 0;n < lines.Length;n++)
				{
					if (lines[n] == string.Empty)
					{
						continue;//null line
					}
					Vector3 position = GetVector(lines[n]);
					bool found = false;
					// Upgrade items use a tighter 1-unit sphere and only match bases with no
					// placedTransform.
					Collider[] cols = Physics.OverlapSphere(position, 1.0f);
					float distance = 100;
					TurretBase tob = null;
					for (int m = 0;m < cols.Length;m++)
					{
						Rigidbody rbody = cols[m].attachedRigidbody;
						if (!rbody)
						{
							rbody = cols[m].rigidbody;
						}
						if (rbody)
						{
							TurretBase t = cols[m].attachedRigidbody.gameObject.GetComponent<TurretBase>();
							if (t)
							{
								if (t.placedTransform == null)
								{
									float torfoundd = (t.transform.position - position).magnitude;
									if (torfoundd < distance)
									{
										distance = torfoundd;
										tob = t;
										found = true;
									}
								}
							}
						}
					}
					if (found)
					{
						UpgradeItem ut = CreateDamagedTurret(lines[n]);
						if (ut)
						{
							// Attaches the recreated item to the matched base.
							tob.upgrade = ut;
							if (NetworkManager.connected)
							{
								Debug.Log("PHOTON: "+photonView+" lines: "+lines[n]+" base: "+tob+" pv: "+tob.photonView+" upgrade: "+ut+" pv: "+ut.photonView);
								photonView.RPC("RPCCreateDamagedTurret",PhotonTargets.Others, lines[n], tob.photonView.viewID, ut.photonView.viewID);
							}
						}
					}
					else
					{

						Debug.Log("Could not find turret base for: "+lines[n]);
					}
				}
			}
		}
		//plants
		if (level.TryGetValue("plants",out plantpersistence))
		{
			// Matched to the closest field within 2 units that has no plant; the created plant is
			// grown at once.
			if (plantpersistence != string.Empty)
			{
				string[] lines = plantpersistence.Split(new char[]{'\n'});
				for (int n = 0;n < lines.Length;n++)
				{
					if (lines[n] == string.Empty)
					{
						continue;//null line
					}
					Vector3 position = GetVector(lines[n]);
					bool found = false;
					Collider[] cols = Physics.OverlapSphere(position, 2.0f);
					float distance = 100;
					Field field = null;
					for (int m = 0;m < cols.Length;m++)
					{
						Rigidbody rbody = cols[m].attachedRigidbody;
						if (!rbody)
						{
							rbody = cols[m].rigidbody;
						}
						if (rbody)
						{
							Field t = cols[m].attachedRigidbody.gameObject.GetComponent<Field>();
							if (t)
							{
								if (t.plant == null)
								{
									float torfoundd = (t.transform.position - position).magnitude;
									if (torfoundd < distance)
									{
										distance = torfoundd;
										field = t;
										found = true;
									}
								}
							}
						}
					}
					if (found)
					{
						field.plant = CreatePlant(lines[n]);
						if (field.plant)
						{
							field.plant.Grow();
							if (NetworkManager.connected)
							{
								photonView.RPC("RPCCreatePlant",PhotonTargets.Others, lines[n], field.photonView.viewID, field.plant.photonView.viewID);
							}
						}
						else
						{
							Debug.LogWarning("Could not create plant: '"+lines[n]+"'");
						}
					}
					else
					{
						
						Debug.LogWarning("Could not find field for: "+lines[n]);
					}
				}
			}
		}

		if (level.TryGetValue("playerTurret", out playerTurretPersistence))
		{
			if (playerTurretPersistence != string.Empty)
			{
				// The carried turret is created, moved to the player's turret mount and picked up
				// by the local player.
				TurretAI tt = CreateTurret(playerTurretPersistence);
				if (!tt)
				{
					Debug.LogError("COULD NOT FIND TURRET: '"+playerTurretPersistence+"'");
				}
				else
				{
					tt.transform.position = Player.me.turretLocation.position;
					if (NetworkManager.connected)
					{
						photonView.RPC("RPCCreatePlayerTurret",PhotonTargets.Others, playerTurretPersistence, tt.photonView.viewID);
					}
					tt.voiceAudio.enabled = false;
					Player.me.Pickup(tt);
					StartCoroutine(EnableVoice(tt));
				}
			}
		}
		//player deployable persistence
		if (level.TryGetValue("deployables",out deployablePersistence))
		{
			if (deployablePersistence != string.Empty)
			{
				// Each name is recreated and added to the local player's inventory; names with no
				// matching prefab are skipped without a log.
				string[] ddlines = deployablePersistence.Split(new char[]{'\n'});
				for (int k = 0;k < ddlines.Length;k++)
				{
					if (ddlines[k] == string.Empty)
					{
						continue;
					}
					Deployable dd = CreateDeployable(ddlines[k]);
					if (dd == null)
					{
						continue;
					}
					Player.me.deployables.AddDeployable(dd);
					if (NetworkManager.connected)
					{
						PhotonView pv = dd.GetComponent<PhotonView>();
						photonView.RPC("RPCCreateDeployable",PhotonTargets.Others, ddlines[k], pv.viewID,Player.me.photonView.viewID); 
					}
				}
			}
		}

		if (level.TryGetValue("pickups",out pickupPersistence))
		{
			if (pickupPersistence != string.Empty)
			{
				string[] ddlines = pickupPersistence.Split(new char[]{'\n'});
				for (int k = 0;k < ddlines.Length;k++)
				{
					if (ddlines[k] == string.Empty)
					{
						continue;
					}
					// Pickups are created, then moved to their saved position and rotation.
					Vector3 position = GetVector(ddlines[k]);
					Quaternion rot = GetRotation(ddlines[k]);
					RobotUpgradePickup pp = CreatePickup(ddlines[k]);
					if (!pp)
					{
						Debug.Log("pickup: "+ddlines[k]+" could not be created");
					}
					else
					{
						pp.transform.position = position;
						pp.transform.rotation = rot;
						if (NetworkManager.connected)
						{
							PhotonView pv = pp.GetComponent<PhotonView>();
							photonView.RPC("RPCCreatePickup",PhotonTargets.Others, ddlines[k], pv.viewID); 
						}
					}
				}
			}
		}

		// my persistence 
		if (level.TryGetValue("player",out playerPersistence))
		{
			if (playerPersistence != string.Empty)
			{
				// Fields are '|'-separated "key:value" pairs. "armour" goes to
				// Shop.CollectSpiderArmour. "rail" grants the rail and then rebuilds each listed
				// turret into slot k-1, starting at k=1 to pass over the empty item before the
				// first ';'.
				string[] ddlines = playerPersistence.Split(new char[]{'|'});
				for (int n = 0;n < ddlines.Length;n++)
				{
					if (ddlines[n] == string.Empty)
					{
						continue;
					}
					string[] sec = ddlines[n].Split(new char[]{':'});
					if (sec[0] == "armour")
					{
						Shop.instance.CollectSpiderArmour(int.Parse(sec[1]));
					}
					else if (sec[0] == "rail")
					{
						Shop.instance.CollectRail(1, Player.me);
						string[] railLines = sec[1].Split(new char[]{';'});
						for (int k = 1;k < railLines.Length;k++)
						{
							if (railLines[k] == string.Empty)
							{
								continue;
							}
							TurretAI tt = CreateTurret(railLines[k]);
							if (!tt)
							{
								Debug.LogError("Could not find turret '"+railLines[k]+"'");
								continue;
							}
							tt.voiceAudio.enabled = false;
							Player.me.AddMiniTurret(tt, k-1);
							StartCoroutine(EnableVoice(tt));
							if (NetworkManager.connected)
							{
								photonView.RPC("RPCCreateMiniTurret",PhotonTargets.Others, railLines[k], k-1, Player.me.photonView.viewID, tt.photonView.viewID);
							}
						}
					}
				}
			}
		}
		string players = string.Empty;
		if (level.TryGetValue("otherPlayers",out players))
		{
			// Each line is rebuilt into a DisconnectedPlayer from its name, armour, rail and
			// turret fields.
			string[] otherPlayersLines = players.Split(new char[]{'\n'});
			for (int n = 0;n < otherPlayersLines.Length;n++)
			{
				string[] ddlines = otherPlayersLines[n].Split(new char[]{'|'});
				NetworkManager.DisconnectedPlayer dp = new NetworkManager.DisconnectedPlayer();
				for (int k = 0;k < ddlines.Length;k++)
				{
					if (ddlines[k] == string.Empty)
					{
						continue;
					}
					string[] sec = ddlines[k].Split(new char[]{':'});
					if (sec[0] == "name")
					{
						dp.name = sec[1];
					}
					if (sec[0] == "armour")
					{
						dp.armour = int.Parse(sec[1]);
					}
					if (sec[0] == "rail")
					{
						dp.rail = true;
						dp.railturrets = sec[1];
					}
					if (sec[0] == "turret")
					{
						dp.turret = sec[1];
					}
				}
				// Health is the network player prefab's maxHealth plus 100 per armour level, so
				// armour 3 adds 300.
				dp.health = NetworkManager.instance.networkPlayerPrefab.maxHealth+100*dp.armour;
				bool found = false;
				// A saved player counts as present only if a connected Photon player has exactly
				// the same name.
				if (NetworkManager.connected)
				{
					for (int k = 0;k < PhotonNetwork.otherPlayers.Length;k++)
					{
						if (PhotonNetwork.otherPlayers[k].name == dp.name)
						{
							found = true;
							break;
						}
					}
				}
				// Absent players are paid out: their upgrade and turret value from GetPlayerValue
				// is added to the level's gold.
				if (found == false)
				{
					Level.instance.gold += GetPlayerValue(dp);
				}
				else
				{
					// A present player with a matching Player object gets the saved state through
					// ReconnectPlayer; otherwise the record waits in disconnectedPlayers.
					bool deployedFound = false;
					//find the connected player and assign 
					for (int k = 0;k < Player.players.Count;k++)
					{
						if (Player.players[k].playerName == dp.name)
						{
							NetworkManager.instance.ReconnectPlayer(Player.players[k].photonView.owner, dp, Player.players[k]);
							deployedFound = true;
							break;
						}
					}
					if (deployedFound == false)
					{
						NetworkManager.disconnectedPlayers.Add(dp);
					}
				}
			}
		}

		//shuttle persistence
		if (level.TryGetValue("shuttle",out shuttlePersistence))
		{
			// Lines are "key:value"; empty lines from the saver's newline layout are skipped, and
			// a "health" line is also accepted here.
			string[] shuttleLines = shuttlePersistence.Split(new char[]{'\n'});
			for (int n = 0;n < shuttleLines.Length;n++)
			{
				if (shuttleLines[n] == string.Empty)
				{
					continue;
				}
				string[] sec = shuttleLines[n].Split(new char[]{':'});
				if (sec[0] == "health")
				{
					Shuttle.instance.stats.SetHealth(float.Parse(sec[1]));
				}
				else if (sec[0] == "armour")
				{
					Shop.instance.CollectShuttleArmour(int.Parse(sec[1]), true);
				}
				else if (sec[0] == "bliss")
				{
					Shop.instance.CollectShuttleBooster(int.Parse(sec[1]));
				}
				else if (sec[0] == "repair")
				{
					Shop.instance.CollectRepair(int.Parse(sec[1]));
				}
			}
		}
		//spawners persistence
		if (level.TryGetValue("spawners",out spawnerpersistence))
		{
			if (spawnerpersistence != string.Empty)
			{
				// Spawners are created rather than matched, then placed at the saved position and
				// rotation.
				string[] lines = spawnerpersistence.Split(new char[]{'\n'});
				for (int n = 0;n < lines.Length;n++)
				{
					if (lines[n] == string.Empty)
					{
						continue;//null line
					}
					Vector3 position = GetVector(lines[n]);
					Quaternion rotation = GetRotation(lines[n]);
					Spawner spawner = CreateSpawner(lines[n]);
					if (!spawner)
					{
						Debug.LogError("Could not recreate persistent spawner: '"+lines[n]+"'");
					}
					else
					{
						spawner.transform.position = position;
						spawner.transform.rotation = rotation;
						if (NetworkManager.connected)
						{
							PhotonView pv = spawner.GetComponent<PhotonView>();
							photonView.RPC("RPCCreateSpawner",PhotonTargets.Others, lines[n], pv.viewID); 
						}
					}
				}
			}
		}
		string extraData = string.Empty;
		if (level.TryGetValue("extra", out extraData))
		{
			if (extraData != string.Empty)
			{
				//pass the loading of extra data to the LevelSpecifics script - it has to recall to the LevelPersistence with higher order actions
				LevelSpecifics.instance.SendMessage("OnLoadLevelProgressExtra", extraData, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	/// <summary>
	/// Client side of a tube break: finds the tube by the master's view ID and breaks it.
	/// </summary>
	[RPC]
	public void RPCSetTubeBroken(int viewID)
	{
		PhotonView pv = PhotonView.Find(viewID);
		MonsterTube tt = pv.GetComponent<MonsterTube>();
		tt.SetBroken();
	}
	/// <summary>
	/// Gold value of a departed player: the shop's value for their armour and rail, plus each
	/// carried or rail turret's own cost and the cost of the turrets upgraded to reach it. With A
	/// (100) upgrading to B (150), carrying B adds 150+100=250. A turret with no turretCosts entry
	/// adds nothing.
	/// </summary>
	public int GetPlayerValue(NetworkManager.DisconnectedPlayer dp)
	{
		int goldToReceive = Shop.instance.GetUpgradeValue(dp.armour, dp.rail);
		if (dp.turret != string.Empty)
		{ 
			for (int n = 0;n < turrets.Length;n++)
			{
				if (turrets[n].researchName == dp.turret)
				{
					if (turretCosts.ContainsKey(turrets[n].baseName))
					{
						goldToReceive += turrets[n].cost+turretCosts[turrets[n].baseName];						
					}
					else
					{
						Debug.LogError("Could not find a cost for: "+turrets[n].baseName);
					}
				}
			}
		}
		if (dp.rail)
		{
			string[] railTurrets = dp.railturrets.Split(new char[]{';'});
			// Starts at 1 to skip the empty item before the first ';'.
			for (int k = 1;k < railTurrets.Length;k++)
			{
				for (int n = 0;n < turrets.Length;n++)
				{
					if (turrets[n].researchName == railTurrets[k])
					{
						if (turretCosts.ContainsKey(turrets[n].baseName))
						{
							goldToReceive += Mathf.FloorToInt(turrets[n].cost+turretCosts[turrets[n].baseName]); 						
						}
						else
						{
							Debug.Log("No parent value for: "+turrets[n]);
						}
					}
				}
			}
		}
		return goldToReceive;
	}

	public Vector3 GetVector(string line)
	{
		string[] xL = line.Split(new char[]{'@'});
		if (xL.Length > 1)
		{
			string xx = xL[1];
			string[] xlines = xx.Split(new char[]{';'});
			float xpx,xpy,xpz;
			if (float.TryParse(xlines[0],out xpx) && float.TryParse(xlines[1],out xpy) && float.TryParse(xlines[2],out xpz))
			{
				return new Vector3(xpx,xpy,xpz);
			}
			else
			{
				Debug.Log("error getting vector from: '"+line+"'");
				return Vector3.zero;
			}
		}
		else
		{
			Debug.Log("error getting vector from: '"+line+"'");
			return Vector3.zero;
		}
	}
	/// <summary>
	/// Reads the third '@' field as x;y;z;w. If that field is missing or a number is malformed,
	/// this throws, so only lines saved with a rotation can be passed here.
	/// </summary>
	Quaternion GetRotation(string line)
	{
		string[] yL = line.Split(new char[]{'@'});
		string yy = yL[2];
		string[] ylines = yy.Split(new char[]{';'});
		Quaternion d = new Quaternion(float.Parse(ylines[0]),float.Parse(ylines[1]),float.Parse(ylines[2]),float.Parse(ylines[3]));
		return d;
	}
	
	/// <summary>
	/// Local creation uses view ID 0.
	/// </summary>
	public Deployable CreateDeployable(string name)
	{
		return CreateDeployable(name, 0);
	}
	/// <summary>
	/// Instantiates the first deployables prefab whose baseName equals the whole given string,
	/// through RecycleManager with the given view ID. Returns null with no log when nothing
	/// matches.
	/// </summary>
	public Deployable CreateDeployable(string name, int viewID)
	{
		for (int n = 0;n < deployables.Length;n++)
		{
			if (deployables[n].baseName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(deployables[n].gameObject, Vector3.zero, Quaternion.identity, viewID);
				go.name += " (persisted)";
				return go.GetComponent<Deployable>();
			}
		}
		return null;
	}
	
	/// <summary>
	/// Client copy of a deployed item, built from the master's line and view ID.
	/// </summary>
	[RPC]
	void RPCCreateDeployed(string line, int viewID, string playerName)
	{
		Debug.Log("RPC CREATE: "+line+" id: "+viewID);
		Vector3 position = GetVector(line);
		Quaternion rot = GetRotation(line);
		DeployablePersistenceAndLimit dd = CreateDeployed(line, viewID, playerName);
		dd.transform.position = position;
		dd.transform.rotation = rot; 
	}
	/// <summary>
	/// Adds the deployable to the player that owns the given view; nothing happens if that view is
	/// not found.
	/// </summary>
	[RPC]
	void RPCCreateDeployable(string line, int viewID, int playerID)
	{
		PhotonView pv = PhotonView.Find(playerID);
		if (pv)
		{
			Player pl = pv.GetComponent<Player>();
			pl.deployables.AddDeployable(CreateDeployable(line,viewID));
		}
	}

	private DeployablePersistenceAndLimit CreateDeployed(string name)
	{
		return CreateDeployed(name, 0);
	}
	/// <summary>
	/// Takes the text before the first '@' as the item name and the last '@' field as the owner, so
	/// "Robot@1;2;3@0;0;0;1@P1" gives owner P1. Any owner passed in is replaced by that value, and
	/// an empty last field falls back to the local user's name. A defence robot also gets the owner
	/// as favouritePlayer and, on the master, retethers.
	/// </summary>
	public DeployablePersistenceAndLimit CreateDeployed(string name, int viewID, string owner = "")
	{
		string[] parts = name.Split(new char[]{'@'});
		name = parts[0];
		//null doesnt stop the loop below
		for (int n = 0;n < deployed.Length;n++)
		{
			if (deployed[n] && deployed[n].deployableItemName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(deployed[n].gameObject, Vector3.zero, Quaternion.identity, viewID);
				go.name += " (persisted)";
				DeployablePersistenceAndLimit dd = go.GetComponent<DeployablePersistenceAndLimit>();
				// name player who initiates the persistence of the deployable
				owner = parts[parts.Length - 1];
				if (string.IsNullOrEmpty(owner))
				{
					owner = WebSocial.instance.localUser.userName;
				}
				dd.deployingPlayerName = owner;

				DeployableDefenceRobot rb = dd.GetComponent<DeployableDefenceRobot>();
				if (rb)
				{
					rb.favouritePlayer = owner;
					if (NetworkManager.isMaster)
					{
						rb.CheckRetether();
					}
				}
				else
				{
					dd.deployingPlayerName = owner;
				}

				// Runs after deployingPlayerName is set.
				dd.FindPlayer();
				return dd;
			}
		}
		Debug.LogError("Could not create deployed for: "+name);
		return null;
	}
	/// <summary>
	/// Client copy of a pickup, placed at the pose stored in the master's line.
	/// </summary>
	[RPC]
	void RPCCreatePickup(string line, int viewID)
	{
		Vector3 position = GetVector(line);
		Quaternion rot = GetRotation(line);
		RobotUpgradePickup pp = CreatePickup(line, viewID);
		pp.transform.position = position;
		pp.transform.rotation = rot; 
	}
	private RobotUpgradePickup CreatePickup(string name)
	{
		return CreatePickup(name, 0);
	}
	/// <summary>
	/// Matches the text before the first '@' against pickup baseNames; returns null with no log
	/// when nothing matches.
	/// </summary>
	public RobotUpgradePickup CreatePickup(string name, int viewID)
	{
		string[] parts = name.Split(new char[]{'@'});
		name = parts[0];

		for (int n = 0;n < pickups.Length;n++)
		{
			if (pickups[n].baseName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(pickups[n].gameObject, Vector3.zero, Quaternion.identity, viewID);
				go.name += " (persisted)";
				RobotUpgradePickup dd = go.GetComponent<RobotUpgradePickup>();
				return dd;
			}
		}
		return null;
	}

	/// <summary>
	/// Client copy of a base turret: placed like the master's copy and linked to the base found by
	/// view ID.
	/// </summary>
	[RPC]
	void RPCCreateTurret(string name, int baseID, int turretID)
	{
		Debug.Log("CREAET TURRET: "+name+" base: "+baseID+" turret: "+turretID);
		PhotonView pv = PhotonView.Find(baseID);
		TurretBase tb = pv.GetComponent<TurretBase>();
		TurretAI tt = CreateTurret(name, turretID);
		if (tb.outplugTransform)
		{
			tt.transform.position = tb.outplugTransform.position;
		}
		else
		{
			tt.transform.position = tb.transform.position;
		}
		tt.voiceAudio.enabled = false;
		tb.turret = tt;
		StartCoroutine(EnableVoice(tt));
	}
	/// <summary>
	/// Client copy of a rail turret, put into slot pos of the player found by view ID.
	/// </summary>
	[RPC]
	void RPCCreateMiniTurret(string name, int pos, int playerID, int turretID)
	{
		Debug.Log("CREATING MINI TURRET: "+name+" for "+playerID+" turret: "+turretID);
		PhotonView pv = PhotonView.Find(playerID);
		Player player = pv.GetComponent<Player>();
		if (player)
		{
			TurretAI tt = CreateTurret(name, turretID);
			tt.voiceAudio.enabled = false;
			player.AddMiniTurret(tt, pos);
			StartCoroutine(EnableVoice(tt));
		}
	}
	[RPC]
	void RPCCreatePlayerTurret(string name, int turretID)
	{
		Debug.Log("CREAET TURRET: "+name+" turret: "+turretID);
		TurretAI tt = CreateTurret(name, turretID);
		tt.voiceAudio.enabled = true;
		StartCoroutine(EnableVoice(tt));
	}

	/// <summary>
	/// Waits one second of scaled game time, then unmutes the turret's voice.
	/// </summary>
	private IEnumerator EnableVoice(TurretAI ai)
	{
		yield return new WaitForSeconds(1.0f);
		ai.voiceAudio.enabled = true;
	}

	public TurretAI CreateTurret(string name)
	{
		return CreateTurret(name, 0);
	}
	/// <summary>
	/// Instantiates the turret prefab whose researchName matches the text before the first '@', and
	/// copies its accumulated upgrade cost into parentCost (C in the Awake example gets 250). Logs
	/// and returns null when no prefab matches.
	/// </summary>
	public TurretAI CreateTurret(string name, int viewID)
	{
		string[] parts = name.Split(new char[]{'@'});
		name = parts[0];
		for (int n = 0;n < turrets.Length;n++)
		{
			if (turrets[n].researchName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(turrets[n].gameObject, Vector3.zero, Quaternion.identity, viewID);
				go.name += " (persisted)";
				TurretAI tt = go.GetComponent<TurretAI>();
				if (turretCosts.ContainsKey(tt.baseName))
				{
					tt.parentCost = turretCosts[tt.baseName];
				}
				return tt;
			}
		}
		Debug.LogError("COULD NOT FIND TURRET FOR: "+name);
		return null;
	}

	/// <summary>
	/// Searches stats first, then the spawners' Stats, by baseName, and instantiates the match at
	/// the given pose and view ID.
	/// </summary>
	public Stats CreateStats(string name, Vector3 pos, Quaternion rot, int viewID)
	{
		for (int n = 0;n < stats.Length;n++)
		{
			if (stats[n].baseName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(stats[n].gameObject, pos, rot, viewID);
				return go.GetComponent<Stats>();
			}
		}
		for (int n = 0;n < spawners.Length;n++)
		{
			Stats ss = spawners[n].GetComponent<Stats>();
			if (ss && ss.baseName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(ss.gameObject, pos, rot, viewID);
				return go.GetComponent<Stats>();
			}
		}
		Debug.LogError("COULD NOT FIND STATS FOR: "+name);
		return null;
	}

	/// <summary>
	/// Matches goop prefabs by exact GameObject name, then instantiates the match at the given pose
	/// with no view ID.
	/// </summary>
	public GameObject CreateGoop(string name, Vector3 pos, Quaternion rot)
	{
		GameObject go = goopList.Find(delegate(GameObject a) {
			return a.name == name;
		});
		if (go)
		{
			return RecycleManager.instance.InstantiateGameObject(go, pos, rot);
		}
		Debug.LogError("Unable to find goop by name '"+name+"'");
		return null;
	}
	/// <summary>
	/// Client copy of a damaged item, placed at the base's outplugTransform and linked to that
	/// base.
	/// </summary>
	[RPC]
	void RPCCreateDamagedTurret(string name, int baseID, int turretID)
	{
		PhotonView pv = PhotonView.Find(baseID);
		TurretBase tb = pv.GetComponent<TurretBase>();
		UpgradeItem ut = CreateDamagedTurret(name, turretID);
		ut.transform.position = tb.outplugTransform.position;
		tb.upgrade = ut;
	}
	private UpgradeItem CreateDamagedTurret(string name) 
	{
		return CreateDamagedTurret(name, 0);
	}
	/// <summary>
	/// Matches the text before the first '@' against damagedItems baseNames.
	/// </summary>
	public UpgradeItem CreateDamagedTurret(string name, int viewID) 
	{
		string[] parts = name.Split(new char[]{'@'});
		name = parts[0];
		for (int n = 0;n < damagedItems.Length;n++)
		{
			if (damagedItems[n] && damagedItems[n].baseName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(damagedItems[n].gameObject, Vector3.zero, Quaternion.identity, viewID);
				go.name += " (persisted)";
				return go.GetComponent<UpgradeItem>();
			}
		}
		Debug.LogError("Could not create damaged turret: "+name);
		return null;
	}
	/// <summary>
	/// Client copy of a plant, linked to the field found by view ID and grown at once.
	/// </summary>
	[RPC]
	void RPCCreatePlant(string name, int fieldID, int plantID)
	{
		PhotonView pv = PhotonView.Find(fieldID);
		Field tb = pv.GetComponent<Field>();
		Plant pp = CreatePlant(name, plantID);
		tb.plant = pp;
		tb.plant.Grow();
	}
	private Plant CreatePlant(string name) 
	{
		return CreatePlant(name, 0);
	}
	/// <summary>
	/// Matches the text before the first '@' against plantName; returns null with no log when
	/// nothing matches.
	/// </summary>
	public Plant CreatePlant(string name, int viewID) 
	{
		string[] parts = name.Split(new char[]{'@'});
		name = parts[0];

		for (int n = 0;n < plants.Length;n++)
		{
			if (plants[n].plantName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(plants[n].gameObject, Vector3.zero, Quaternion.identity, viewID);
				go.name += " (persisted)";
				return go.GetComponent<Plant>();
			}
		}
		return null;
	}
	/// <summary>
	/// Client copy of a spawner, placed at the pose stored in the master's line.
	/// </summary>
	[RPC]
	void RPCCreateSpawner(string line, int viewID)
	{
		Vector3 position = GetVector(line);
		Quaternion rotation = GetRotation(line);
		Spawner sp = CreateSpawner(line, viewID);
		sp.transform.position = position;
		sp.transform.rotation = rotation;
	}
	private Spawner CreateSpawner(string name) 
	{
		return CreateSpawner(name, 0);
	}
	/// <summary>
	/// Matches the text before the first '@' against the spawners' Stats baseName, then returns
	/// that object's Spawner component.
	/// </summary>
	private Spawner CreateSpawner(string name, int viewID) 
	{
		string[] parts = name.Split(new char[]{'@'});
		name = parts[0];
		for (int n = 0;n < spawners.Length;n++)
		{
			if (spawners[n].baseName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(spawners[n].gameObject, Vector3.zero, Quaternion.identity, viewID);
				go.name += " (persisted)";
				return go.GetComponent<Spawner>();
			}
		}
		return null;
	}

}
