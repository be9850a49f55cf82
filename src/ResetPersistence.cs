/*
 * Lets the player clear the saved arena persistence for the enclosing LevelSelector's stage, and
 * hides itself when nothing is saved. Clicks count only between Open and Close. Clearing runs
 * after a click sound, the sign-click callback and closing the zoom view.
 */
using UnityEngine;

public class ResetPersistence : MonoBehaviour 
{
    LevelSelector selector;
    float openTime;
    bool interacting;
    public SignClick signClick;

    public AudioClip sound;

    void Awake()
    {
        selector = McTools.GetComponentInParent<LevelSelector>(transform);
        if (!LevelPersistence.HasArenaPersistence(selector.stageName))
            gameObject.SetActive(false);
    }

    void Open()
    {
        interacting = true;
        openTime = Time.time;
    }

    void Close()
    {
        interacting = false;
    }

    public void XOnMouseUp()
    {
        if (interacting)
        {
            StartCoroutine(PressButton());
        }
    }

    System.Collections.IEnumerator PressButton()
    {
        AudioSource.PlayClipAtPoint(sound, transform.position);
        signClick.OnSignButtonClick();
        GameGUIManager.instance.CloseZoom(false);
       
        yield return new WaitForSeconds(0.1f);
        

        LevelPersistence.ClearArenaPersistence(selector.stageName);
        gameObject.SetActive(false);
    }
}
