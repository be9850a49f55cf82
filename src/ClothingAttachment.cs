/*
 * Marks a character slot and the Clothing item attached there.
 */
using UnityEngine;

public class ClothingAttachment : MonoBehaviour{
    public enum Type{
		HAT = 0,
		MOUTH = 2,
		SHOE
	};
	public Type type;
	public Clothing attached;

}
