/*
 * Holds the player's spider customisation (colour, decal and worn clothing) as a scene singleton.
 * Each choice is applied to Player.me when it exists and, while connected, is also written to the
 * Photon player's custom properties. Awake records the first colour and decal entries as defaults
 * and then shuffles both arrays, so after that, index 0 no longer has to be the default. Choices
 * are saved to XPlayerPrefs as names. Clothing is stored as a newline-joined list of baseNames and
 * rebuilt against allClothing. Clothing bonuses add up to a percentage multiplier, and buying
 * clothing spends research resource before equipping the item.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class CustomiseManager : MonoBehaviour 
{
	private static CustomiseManager _instance;
	/// <summary>
	/// Finds the component lazily when _instance is unset or the object has been destroyed; Awake
	/// also assigns it directly.
	/// </summary>
	public static CustomiseManager instance
	{
		get
		{
			if(!_instance)
				_instance = FindObjectOfType(typeof(CustomiseManager)) as CustomiseManager;
			return _instance;
		}
	}

	/// <summary>
	/// allClothing is the catalogue searched by baseName; wornClothing is the equipped list and can
	/// hold duplicates, since shoes are added four times.
	/// </summary>
	public List<Clothing> allClothing;
	public List<Clothing> wornClothing;

	private SpiderColour defaultColour;
	private SpiderDecal defaultDecal;

	void Awake()
	{
		_instance = this;
		// Defaults are captured before the shuffle below, so reset always returns to the array's
		// original first entries.
		chosenColour = defaultColour = spiderColours[0];
		chosenDecal = defaultDecal = spiderDecals[0];
		// Shuffles decals from the last index down, swapping each with index j = floor((i+1) *
		// Random.value); for example, with i = 3 and a value of 0.6, j = floor(2.4) = 2, so
		// entries 3 and 2 swap.
		for(int i = spiderDecals.Length-1;i>0;i--)
		{
			int j = Mathf.FloorToInt((i+1)*UnityEngine.Random.value);
			SpiderDecal tempDecal = spiderDecals[i];
			spiderDecals[i] = spiderDecals[j];
			spiderDecals[j] = tempDecal;
		}
		// Colours are shuffled the same way, independently of the decals, so a colour and a decal
		// that started at the same index end up unrelated.
		for(int i = spiderColours.Length-1;i>0;i--)
		{
			int j = Mathf.FloorToInt((i+1)*UnityEngine.Random.value);
			SpiderColour tempColour = spiderColours[i];
			spiderColours[i] = spiderColours[j];
			spiderColours[j] = tempColour;
		}
	}

	[Serializable]
	public class SpiderColour
	{
		public string name;
		public Color color;
	}

	[Serializable]
	public class SpiderDecal
	{
		public string name;
		public Texture2D tex;
		public Texture2D uiTex;
	}

	public enum BonusType
	{
		POWER,
		SPEED,
		ARMOUR,
	}

	public Outfit customiseOutfit;

	public SpiderColour[] spiderColours;
	public SpiderDecal[] spiderDecals;

	internal SpiderColour chosenColour;
	internal SpiderDecal chosenDecal;

	private Action closeAction;
	private Action cancelAction;

	/// <summary>
	/// An unknown name resolves to spiderColours[0], which after Awake's shuffle is not necessarily
	/// the default colour.
	/// </summary>
	public void ChooseSpiderColour(string name)
	{
		ChooseSpiderColour(GetSpiderColour(name));
	}

	public void ChooseSpiderColour(SpiderColour col)
	{
		chosenColour = col;
		if(Player.me)
		{	
			Player.me.SetSpiderColour(col.color);
		}

		// Reads the player's current custom properties, sets the one key and writes the table
		// back, so other properties are sent again unchanged.
		if (NetworkManager.connected) {
			ExitGames.Client.Photon.Hashtable props = PhotonNetwork.player.customProperties;
			props["spiderColour"] = col.name;
			PhotonNetwork.player.SetCustomProperties(props);
		}
	}

	/// <summary>
	/// Each value is written under both a player- key and a -change key with identical contents.
	/// </summary>
	public void SaveCustomisation()
	{
		XPlayerPrefs.SetString("player-spidercolour", chosenColour.name);
		XPlayerPrefs.SetString("player-spiderdecal", chosenDecal.name);
		XPlayerPrefs.SetString("spidercolour-change", chosenColour.name);
		XPlayerPrefs.SetString("spiderdecal-change", chosenDecal.name);

		// Joins baseNames with newlines; for example, a hat plus shoes gives
		// "hat\nshoe\nshoe\nshoe\nshoe", because each shoe entry is saved separately.
		string clothingSaveString = string.Empty;
		for(int i = 0;i<wornClothing.Count;i++){
			if(!string.IsNullOrEmpty(clothingSaveString)){
				clothingSaveString += "\n";
			}
			clothingSaveString += wornClothing[i].baseName;
		}
		XPlayerPrefs.SetString("player-clothing", clothingSaveString);
		XPlayerPrefs.SetString("player-clothing-change", clothingSaveString);
	}

	public void LoadCustomisation()
	{
		// Ensures a chosen value exists before the fallback branches below apply it to the player.
		if(chosenColour == null)
		{
			chosenColour = spiderColours[0];
		}

		if(chosenDecal == null)
		{
			chosenDecal = spiderDecals[0];
		}

		string spiderColName = XPlayerPrefs.GetString("player-spidercolour", string.Empty);
		// With no saved name, the current choice is only applied to the player; a saved name goes
		// through ChooseSpiderColour, which also updates Photon.
		if(spiderColName!=string.Empty)
		{
			ChooseSpiderColour(GetSpiderColour(spiderColName));
		}else if(Player.me){
			Player.me.SetSpiderColour(chosenColour.color);
		}

		string spiderDecalName = XPlayerPrefs.GetString("player-spiderdecal", string.Empty);
		if(spiderDecalName!=string.Empty)
		{
			ChooseSpiderDecal(GetSpiderDecal(spiderDecalName));
		}else if(Player.me){
			Player.me.SetSpiderDecal(chosenDecal.tex);
		}

		string clothing = XPlayerPrefs.GetString("player-clothing", string.Empty);
		// wornClothing is replaced only when Player.me exists; without a player, the saved
		// clothing is not loaded.
		if(Player.me){
			Player.me.SetClothing(wornClothing = GetClothing(clothing));
		}
	}

	/// <summary>
	/// Splits on newlines and matches each part exactly and case-sensitively against allClothing;
	/// unmatched parts are logged and skipped, and a null or empty string gives an empty list.
	/// </summary>
	public List<Clothing> GetClothing(string clothing){
		List<Clothing> clothingList = new List<Clothing>();
		if(!string.IsNullOrEmpty(clothing)){
			string[] clothingParts = clothing.Split(new char[]{'\n'});
			for(int i = 0;i<clothingParts.Length;i++){
				Clothing c = allClothing.Find((Clothing a) => {return a.baseName == clothingParts[i];});
				if(c){
					clothingList.Add(c);
				}else{
					Debug.LogWarning("Could not find clothing for: "+clothingParts[i]);
				}
			}
		}
		return clothingList;
	}

	public void ResetCustomisation()
	{
		SetDefaultCustomisation();
	}

	/// <summary>
	/// Restores the captured defaults and clears wornClothing in place, so the same list instance
	/// is passed to SetClothing.
	/// </summary>
	public void SetDefaultCustomisation()
	{
		chosenColour = defaultColour;
		chosenDecal = defaultDecal;
		if(Player.me)
		{
			Player.me.SetSpiderDecal(chosenDecal.tex);
		}
		if(Player.me)
		{
			Player.me.SetSpiderColour(chosenColour.color);
		}
		wornClothing.Clear();
		if(Player.me){
			Player.me.SetClothing(wornClothing);
		}
	}

	public Color GetDefaultColour()
	{
		return defaultColour.color;
	}

	public Texture2D GetDefaultDecal()
	{
		return defaultDecal.tex;
	}

	public void ChooseSpiderDecal(SpiderDecal dec)
	{
		chosenDecal = dec;
		if(Player.me)
		{	
			Player.me.SetSpiderDecal(dec.tex);
		}

		if (NetworkManager.connected) {
			ExitGames.Client.Photon.Hashtable props = PhotonNetwork.player.customProperties;
			props["spiderDecal"] = dec.name;
			PhotonNetwork.player.SetCustomProperties(props);
		}
	}

	/// <summary>
	/// Compares names case-insensitively through ToLowerInvariant; name must be non-null, and no
	/// match returns element 0.
	/// </summary>
	public SpiderColour GetSpiderColour(string name)
	{
		for(int i = 0;i<spiderColours.Length;i++){
			if(spiderColours[i].name.ToLowerInvariant() == name.ToLowerInvariant()){
				return spiderColours[i];
			}
		}
		return spiderColours[0];
	}

	public SpiderDecal GetSpiderDecal(string name)
	{
		for(int i = 0;i<spiderDecals.Length;i++){
			if(spiderDecals[i].name.ToLowerInvariant()==name.ToLowerInvariant()){
				return spiderDecals[i];
			}
		}
		return spiderDecals[0];
	}

	/// <summary>
	/// Adds integer bonuses as percentage points; for example, bonuses of 10 and 5 give (100 + 15)
	/// / 100 = 1.15. Shoes count four times because they appear four times in the list.
	/// </summary>
	public float GetCustomisationMultiplier(BonusType type, List<Clothing> clothing = null){
		int val = 0;
		if(clothing==null){
			clothing = wornClothing;
		}
		 for(int i = 0;i<clothing.Count;i++){
			val+=clothing[i].GetBonus(type);
		}
		return (100.0f + val) / 100.0f;
	}

	/// <summary>
	/// Saves locally first, then asks NetworkManager to push the update.
	/// </summary>
	public void FinishCustomisation(){
		SaveCustomisation();
		NetworkManager.instance.UpdateCustomisation();
	}

	public void UseInventoryItem(string baseName){
		ChooseClothing(baseName);
	}

	/// <summary>
	/// Removes every worn item of the same clothing type before adding the new one; an unknown
	/// baseName changes nothing.
	/// </summary>
	public void ChooseClothing(string baseName){
		Clothing c = allClothing.Find((Clothing a) => {return a.baseName == baseName;});
		if(c){
			wornClothing.RemoveAll((Clothing a) => {return a.clothingType == c.clothingType;});
			int count = 1;
			if(c.clothingType == ClothingAttachment.Type.SHOE){
				count = 4;
			}
			for(int i = 0;i<count;i++){
				wornClothing.Add(c);
			}
			if(Player.me){
				Player.me.SetClothing(wornClothing);
			}
		}
	}

	public void ClearClothing(ClothingAttachment.Type type){
		wornClothing.RemoveAll((Clothing a) => {return a.clothingType == type;});
		if(Player.me){
			Player.me.SetClothing(wornClothing);
		}
	}

	/// <summary>
	/// Returns true without charging when the item is already owned, and false for an unknown item
	/// or too little resource. Otherwise it deducts the cost, logs the change, saves, adds the item
	/// to the inventory and equips it.
	/// </summary>
	public bool BuyInventoryItem(string baseName){
		if(WebSocial.instance.GetInventoryCount(baseName)<1){
			Clothing c = allClothing.Find((Clothing a) => {return a.baseName == baseName;});
			if(c)
			{
				if(ResearchResourceManager.instance.resource>=c.diamondCost)
				{
					//Take diamonds from player
					ResearchResourceManager.instance.AddResourceCampaign(-c.diamondCost);
					WebSocial.instance.LogResourceChange(-c.diamondCost, "Clothing "+c.baseName);
					ResearchResourceManager.instance.SaveResources();
					
					//Add item to player inventory
					WebSocial.instance.LogAddInventory(c.baseName);
					XPlayerPrefs.Save();
					NNInventory.instance.AddItem(c);
					NNInventory.instance.Reposition();
					ChooseClothing(c.baseName);
					return true;
				}
				else
				{
					//Not enough diamonds
					return false;
				}
			}
			else
			{
				//This means the clothing could not be found...
				return false;
			}
		}else{
			//No need to buy an item you already have.
			return true;
		}
	}
}
