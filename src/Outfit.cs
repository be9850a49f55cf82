/*
 * Fills ClothingAttachment slots with clothing instances and clears them. Awake can fill the slot
 * array from children, AddClothing puts an instance in the first free slot of the matching type,
 * and Clear destroys every attached instance.
 */
using UnityEngine;

public class Outfit : MonoBehaviour {

    public ClothingAttachment[] attachments;
    public bool autofind = true;

	void Awake () {
        if (autofind) {
            attachments = GetComponentsInChildren<ClothingAttachment>();
        }
    }

    public void Clear()
    {
        for (int i = 0; i < attachments.Length; i++)
        {
            // Null slots are skipped; occupied ones are destroyed and emptied so AddClothing can
            // use them again.
            if (attachments[i] && attachments[i].attached)
            {
                Destroy(attachments[i].attached.gameObject);
                attachments[i].attached = null;
            }
        }
    }

    public void AddClothing(Clothing prefab)
    {
        for (int i = 0; i < attachments.Length; i++)
        {
            // Only the first empty slot of the matching type is filled; with no free slot the call
            // does nothing.
            if (attachments[i].type == prefab.clothingType && !attachments[i].attached)
            {
                attachments[i].attached = Instantiate(prefab, attachments[i].transform.position, attachments[i].transform.rotation) as Clothing;
                // Copies the prefab's name, replacing the "(Clone)" suffix that Instantiate adds.
                attachments[i].attached.name = prefab.name;
                attachments[i].attached.transform.parent = attachments[i].transform;

                // The clothing takes the slot's layer, children included.
                Utils.SetLayerRecursively(attachments[i].attached.transform, attachments[i].gameObject.layer);
                break;
            }
        }
    }
}
