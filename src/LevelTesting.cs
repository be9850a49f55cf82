/*
 * Saves and restores a level's progress in XPlayerPrefs, under keys that start with save- and the
 * loaded level name. Non-enemy turrets, except the one the local player carries, are stored as
 * name@x;y;z lines, and so are all plants. The carried turret, wave, gold, player position and
 * found blueprint names are stored too. Loading fills the first empty TurretBase or Field found
 * within 1 unit of each saved point. It fills each with a new instance of the prefab of that name
 * from the turrets or plants arrays.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelTesting : MonoBehaviour
{
	static private LevelTesting _instance;
	
	public TurretAI[] turrets;
	public Plant[] plants;
	public AI[] monsters;
	
	public Rect loadButtonRect = new Rect(0,0,300,50);
	public Rect saveButtonRect = new Rect(0,0,300,50);
	
	static public LevelTesting instance
	{
		get
		{
			// The object is found once and cached; if none exists, the search repeats on every
			// call.
			if(_instance == null)
				_instance = FindObjectOfType(typeof(LevelTesting)) as LevelTesting;
			
			return _instance;
		}
	}
	
	public void SaveLevelProgress()
	{
		TurretAI[] turretsInPlay = FindObjectsOfType(typeof(TurretAI)) as TurretAI[];
		
		string saveGameData = "";
		
		string playerTurretGameData = "";
		
		//save turrets
		for(int i = 0; i < turretsInPlay.Length; i++)
		{
			if(turretsInPlay[i].isEnemy)
				continue;
			
			if(turretsInPlay[i] == Player.me.currentTurret)
			{
				// The carried turret keeps only its name and is handed back to the player on load.
				playerTurretGameData = turretsInPlay[i].researchName;
			}
			else
			{
				if(saveGameData != "")
					saveGameData += "\n";
				
				Vector3 pos = turretsInPlay[i].transform.position;
				saveGameData += turretsInPlay[i].researchName + "@" + pos.x + ";" + pos.y + ";" + pos.z;
			}
		}
		
		//save plants
		Plant[] plantsInPlay = FindObjectsOfType(typeof(Plant)) as Plant[];
		
		string plantsData = "";
		
		for(int i = 0; i < plantsInPlay.Length; i++)
		{
			if(plantsData != "")
				plantsData += "\n";
			
			Vector3 pos = plantsInPlay[i].transform.position;
			plantsData += plantsInPlay[i].plantName + "@" + pos.x + ";" + pos.y + ";" + pos.z;
		}
		
		//save blueprints
		List<Research> blueprints = ResearchResourceManager.instance.GetBlueprintsFound();
		
		string blueprintData = "";
		for(int i = 0; i < blueprints.Count; i++)
		{
			if(blueprintData != "")
				blueprintData += "\n";
			
			blueprintData += blueprints[i].name;
		}
		
		// For a level named Farm, the keys become save-Farm-turrets, save-Farm-gold and so on.
		string prefPrefix = "save-"+Application.loadedLevelName;
		
		//send it all to player prefs
		XPlayerPrefs.SetString(prefPrefix+"-turrets", saveGameData);
		XPlayerPrefs.SetString(prefPrefix+"-playerTurret", playerTurretGameData);
		XPlayerPrefs.SetString(prefPrefix+"-plants", plantsData);
		if(WaveGenerator.instance)
			XPlayerPrefs.SetInt(prefPrefix+"-wave", WaveGenerator.instance.level);
		XPlayerPrefs.SetInt(prefPrefix+"-gold", Level.instance.gold);
		// Stored as Vector3 text and read back with McTools.ParseVector.
		XPlayerPrefs.SetString(prefPrefix+"-playerposition", Player.me.transform.position.ToString());
		
		XPlayerPrefs.SetString(prefPrefix+"-research", blueprintData);
	}
	
	public void LoadLevelProgress(bool prev)
	{
		string prefPrefix = "save-"+Application.loadedLevelName;
		
		//get gold
		Level.instance.gold = XPlayerPrefs.GetInt(prefPrefix+"-gold", 0);
		if(WaveGenerator.instance)
			WaveGenerator.instance.level = XPlayerPrefs.GetInt(prefPrefix+"-wave", WaveGenerator.instance.level);
		
		string saveGamedata = XPlayerPrefs.GetString(prefPrefix+"-turrets", "");
		
		// Splitting an empty string gives one empty entry, which the check below skips.
		string[] turretGameData = saveGamedata.Split('\n');
		
		for(int i = 0; i < turretGameData.Length; i++)
		{
			if(turretGameData[i] == "")
				continue;
			
			string[] turret = turretGameData[i].Split('@');
			string turretPosition = turret[1];
			string[] posParts = turretPosition.Split(';');
			Vector3 pos = new Vector3(float.Parse(posParts[0]), float.Parse(posParts[1]), float.Parse(posParts[2]));
			
			// Saved points are matched to bases by overlap within a 1-unit sphere rather than by
			// identity.
			Collider[] cols = Physics.OverlapSphere(pos, 1);
			
			for(int c = 0; c < cols.Length; c++)
			{
				Rigidbody rb = cols[c].attachedRigidbody;
				if(!rb)
					rb = cols[c].rigidbody;
				if(rb)
				{
					TurretBase tb = cols[c].attachedRigidbody.gameObject.GetComponent<TurretBase>();
					// Only an empty base takes the turret, and the loop stops at the first one, so
					// each saved line fills at most one base.
					if(tb && tb.turret == null)
					{
						// A name missing from turrets gives null, which leaves the base empty.
						tb.turret = CreateTurret(turret[0]);
						break;
					}
				}
			}
		}
		
		//get the plants
		string plantsData = XPlayerPrefs.GetString(prefPrefix+"-plants", "");
		string[] plantsGameData = plantsData.Split('\n');
		
		for(int i = 0; i < plantsGameData.Length; i++)
		{
			if(plantsGameData[i] == "")
				continue;
			
			string[] plant = plantsGameData[i].Split('@');
			string plantPosition = plant[1];
			string[] posParts = plantPosition.Split(';');
			Vector3 pos = new Vector3(float.Parse(posParts[0]), float.Parse(posParts[1]), float.Parse(posParts[2]));
			
			Collider[] cols = Physics.OverlapSphere(pos, 1);
			
			for(int c = 0; c < cols.Length; c++)
			{
				Rigidbody rb = cols[c].attachedRigidbody;
				if(!rb)
					rb = cols[c].rigidbody;
				if(rb)
				{
					Field tb = cols[c].attachedRigidbody.gameObject.GetComponent<Field>();
					// Fields follow the same rule: the first empty one near the point gets the
					// plant.
					if(tb && tb.plant == null)
					{
						tb.plant = CreatePlant(plant[0]);
						break;
					}
				}
			}
		}
		
		//get player turret
		string playerTurret = XPlayerPrefs.GetString(prefPrefix+"-playerTurret", "");
		if(playerTurret != "")
			Player.me.Pickup(CreateTurret(playerTurret));
		
		//get all the blueprints
		string researchData = XPlayerPrefs.GetString(prefPrefix+"-research", "");
		string[] researchDataSplit = researchData.Split('\n');
		
		for(int i = 0; i < researchDataSplit.Length; i++)
		{
			if(researchDataSplit[i] == "")
				continue;
			
			// Each saved blueprint name is marked as researched.
			ResearchResourceManager.instance.SetResearched(researchDataSplit[i]);
		}
		
		//set player position
		string playerPos = XPlayerPrefs.GetString(prefPrefix+"-playerposition", "");
		if(playerPos != "")
			Player.me.transform.position = McTools.ParseVector(playerPos);
	}
	
	private TurretAI CreateTurret(string name)
	{
		for(int i = 0; i < turrets.Length; i++)
		{
			// The first prefab whose researchName matches is copied; the method returns null when
			// none matches.
			if(turrets[i].researchName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(turrets[i].gameObject);
				return go.GetComponent<TurretAI>();
			}
		}
		return null;
	}
	
	private Plant CreatePlant(string name)
	{
		for(int i = 0; i < plants.Length; i++)
		{
			if(plants[i].plantName == name)
			{
				GameObject go = RecycleManager.instance.InstantiateGameObject(plants[i].gameObject);
				return go.GetComponent<Plant>();
			}
		}
		return null;
	}
}
