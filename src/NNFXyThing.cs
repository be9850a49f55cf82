/*
 * Controls a group of NGUI tweeners as one effect: DoEeet activates the object, resets each
 * tweener's hierarchy and plays them forward. Show resets them and leaves them disabled at their
 * start pose. Hide resets, disables and deactivates the object.
 */
using UnityEngine;
using System.Collections.Generic;


public class NNFXyThing : MonoBehaviour
{
    public List<UITweener> things;

    public void DoEeet()
    {
        gameObject.SetActive(true);
        // All resets finish before any play starts, so no tweener plays from a stale state.
        things.ForEach(delegate(UITweener t)
            {
                t.gameObject.BroadcastMessage("Reset", SendMessageOptions.DontRequireReceiver);
            });
        things.ForEach(delegate(UITweener t)
            {
                // Broadcast to every component under each tweener's object, not only to the
                // tweener.
                t.gameObject.BroadcastMessage("Play", true);
            });
    }

    public void Show()
    {
        gameObject.SetActive(true);
        things.ForEach(delegate(UITweener t)
            {
                t.gameObject.BroadcastMessage("Reset", SendMessageOptions.DontRequireReceiver);
            });
        things.ForEach(delegate(UITweener t)
            {
                t.enabled = false;
            });
    }

    public void Hide()
    {
        things.ForEach(delegate(UITweener t)
            {
                t.gameObject.BroadcastMessage("Reset", SendMessageOptions.DontRequireReceiver);
            });
        things.ForEach(delegate(UITweener t)
            {
                t.enabled = false;
            });
        gameObject.SetActive(false);
    }

    private void Awake()
    {
        // Starts hidden; Show or DoEeet must reactivate it.
        gameObject.SetActive(false);
    }
}
