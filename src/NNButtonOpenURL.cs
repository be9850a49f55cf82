/*
 * Opens a store link with the player's diamond code put in place of "[CODE]"; for guests the
 * substitution is skipped, so codeURL keeps its previous value.
 */
using UnityEngine;

public class NNButtonOpenURL : MonoBehaviour {

    private string codeURL;
    public string URL = "http://buy.storefront.example/";

    void OnEnable()
    {
        if(!NNManager.instance.isGuest)
        {
            codeURL = URL.Replace("[CODE]", NNManager.instance.diamondCode);
        }
    }

    void OnClick()
    {
        Application.OpenURL(codeURL);
    }
}
