/*
 * On click, springs the enclosing draggable panel so that this object moves to the panel's local
 * origin.
 */
using UnityEngine;

public class CenterOnObject : MonoBehaviour {

	public UIDraggablePanel dragPanel;

    

    void Start()
    {
        dragPanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
            
    }

    void OnClick()
    {
        Center();
    }

    public void Center()
    {
        if (dragPanel != null)
        {
            Vector3 vec = dragPanel.transform.worldToLocalMatrix.MultiplyPoint3x4(transform.position);

            // The local position is negated, so an object at (40,-20) moves the panel to (-40,20).
            SpringPanel.Begin(dragPanel.gameObject, -vec, 7);
        }
    }
}
