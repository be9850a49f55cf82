/*
 * Lets a paint pot pick the spider colour. Start tints the pot's paint, Update registers it as
 * interactable only while no dialogue or info zoom is open, and XOnMouseUp applies the colour and
 * plays a sound.
 */
using UnityEngine;

public class PaintPotCustomise : MonoBehaviour
{
    public string colourName;
    public MeshRenderer paint;

    [Comment("Where to anchor the interaction icon")]
    public Transform interactionTransform;

    private bool interactable;

    void Start() {
        // Scaling the colour by 0.7 darkens it, and it also scales alpha.
        paint.material.color = CustomiseManager.instance.GetSpiderColour( colourName ).color * 0.7f;
    }

    public void Update() {
        // The flag is cleared each frame, so a click counts only if this frame's checks passed.
        interactable = false;
        if (DialogueManager.instance.playing)
        {
            return;
        }

        // If info zoom is open, don't allow spiders to be re-selected
        if (GameGUIManager.instance.infoZoomActive) {
            return;
        }

        interactable = true;
        Interaction.instance.AddInteractable(this, interactionTransform, false, false);

        bool mouseOver = rigidbody != null && Interaction.instance.mouseOverTarget == rigidbody;

        if (mouseOver)
        {
            Debug.Log("MOUSE OVER TARGET:" + Interaction.instance.mouseOverTarget);
            CustomCursor.instance.Interact(true);
        }
    }

    public void XOnMouseUp() {
        // Picking the colour already chosen does nothing.
        if (interactable && CustomiseManager.instance.chosenColour.name != colourName) {
            CustomiseManager.instance.ChooseSpiderColour( colourName );
            CustomiseManager.instance.FinishCustomisation();

            // The sound spawns at the interaction anchor if set, otherwise at the pot.
            RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.paintSound, interactionTransform ? interactionTransform.position : transform.position, Quaternion.identity);
        }
    }
}
