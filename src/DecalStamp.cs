/*
 * Lets the player pick a spider decal by clicking a scene object. Each frame, while no dialogue
 * plays and the info zoom is closed, it registers with Interaction and shows the interact cursor
 * on mouse-over.
 */
using UnityEngine;

public class DecalStamp : MonoBehaviour 
{
    public string decalName;
	public MeshRenderer decal;

        [Comment("Where to anchor the interaction icon")]
    public Transform interactionTransform;

    bool interactable = false;

	// Use this for initialization
	void Start () 
	{
		decal.material.mainTexture = CustomiseManager.instance.GetSpiderDecal(decalName).tex;
	}
	
	// Update is called once per frame
	public void Update () 
	{
        // Reset every frame, so XOnMouseUp only acts after an Update that passed both checks.
        interactable = false;

        if (!DialogueManager.instance.playing)
        {
            if (GameGUIManager.instance.infoZoomActive)
                return;

            interactable = true;

            Interaction.instance.AddInteractable(this, interactionTransform, false, false);

            bool mouseOver = rigidbody != null && Interaction.instance.mouseOverTarget == rigidbody;

            if (mouseOver)
                CustomCursor.instance.Interact(true);
        }
	}

    public void XOnMouseUp()
    {
        // Clicking the decal that is already chosen does nothing, so there is no repeat sound and
        // no second finish.
        if(interactable && CustomiseManager.instance.chosenDecal.name != decalName)
        {
            CustomiseManager.instance.ChooseSpiderDecal(CustomiseManager.instance.GetSpiderDecal(decalName));
            CustomiseManager.instance.FinishCustomisation();

            // The sound spawns at the interaction anchor, or at this object when there is no
            // anchor.
            RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.decalStampSound, interactionTransform ? interactionTransform.position : transform.position, Quaternion.identity);
        }
    }
}
