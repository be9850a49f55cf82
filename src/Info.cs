/*
 * Shows info buttons on anchor objects, but only on levels that have not been completed before.
 * Once the level start script finishes, ShowInfos shows bits that have no trigger one after
 * another. Other bits wait until their anchor is enabled or until a wave is reached. ShowThis
 * waits for each bit's delay, then adds an image or localized text button if the anchor is still
 * active.
 */
using UnityEngine;
using System.Collections;
public class Info : GameEventListener
{

    [System.Serializable]
    public class InfoBit
    {
        public string text;
        public Texture2D image;
        public float delay;
        public Transform anchor;
        public bool whenAppears;
        public Vector2 offset;
        [HideInInspector]
        public bool shown;
        /// <summary>
        /// A value of -1 means the bit is not triggered by a wave.
        /// </summary>
        public int onWaveNumber = -1;
        public float zoomDistance = 5;
    }
    public InfoBit[] infoBits;
    bool completedBefore = false;
    /// <summary>
    /// Gates both event handlers, so nothing event-triggered appears on a level that was already
    /// completed.
    /// </summary>
    bool ready = false;
    
    // Use this for initialization
    void Start()
    {
        if (LevelManager.IsLevelCompleted(Application.loadedLevelName))
        {
            completedBefore = true;
        }
    }

    public override void OnLevelStartScriptFinished()
    {
        if (!completedBefore)
        {
            ready = true;
            StartCoroutine(ShowInfos());
        }
    }

    public override void OnEnableThis(GameObject o)
    {
        base.OnEnableThis(o);
        if (ready)
        {
            foreach (InfoBit infoBit in infoBits)
            {
                // Only bits marked whenAppears whose anchor is the object just enabled.
                if (!infoBit.shown && infoBit.anchor && (infoBit.anchor.gameObject == o) && infoBit.whenAppears)
                {
                    StartCoroutine(ShowThis(infoBit));
                    // Marked right away, before the delayed display, so repeated events do not
                    // queue the bit twice.
                    infoBit.shown = true;
                }
            }
        }
    }
    public override void OnWaveStarted(int current, int total)
    {
        base.OnWaveStarted(current, total);
        if (ready)
        {
            foreach (InfoBit infoBit in infoBits)
            {
                // The <= test lets a bit for wave 2 still appear at wave 3 if its anchor was
                // inactive during wave 2.
                if (!infoBit.shown && infoBit.anchor && infoBit.anchor.gameObject.activeSelf &&( infoBit.onWaveNumber != -1) && (infoBit.onWaveNumber <= current))
                {
                    StartCoroutine(ShowThis(infoBit));
                    infoBit.shown = true;
                }
            }
        }
    }


    IEnumerator ShowInfos()
    {
        foreach (InfoBit infoBit in infoBits)
        {
            if ((infoBit.anchor) && infoBit.anchor.gameObject.activeSelf && (!infoBit.whenAppears) && (infoBit.onWaveNumber == -1))
            {
                // Waiting on each coroutine makes the delays add up in sequence instead of running
                // in parallel.
                yield return StartCoroutine(ShowThis(infoBit));
            }
        }
        yield return null;
    }

    IEnumerator ShowThis(InfoBit ib)
    {
        yield return new WaitForSeconds(ib.delay);
        // Checked again after the delay, because the anchor may have been destroyed or deactivated
        // while waiting, in which case nothing is shown.
        if (ib.anchor && ib.anchor.gameObject.activeSelf)
        {
            // An image takes precedence over text.
            if (ib.image)
            {
                GameGUIManager.instance.AddInfoButton(ib.anchor, ib.offset, ib.image, ib.zoomDistance);
            }
            else
            {
                GameGUIManager.instance.AddInfoButton(ib.anchor, ib.offset, Localization.instance.Get(ib.text), ib.zoomDistance);
            }
        }
    }
}
