/*
 * On start, puts on the named clothing and ends customisation.
 */
using UnityEngine;

public class ClothingAutoSet : MonoBehaviour{
	public string clothingName;

	void Start(){
		CustomiseManager.instance.ChooseClothing(clothingName);
		CustomiseManager.instance.FinishCustomisation();
	}
}
