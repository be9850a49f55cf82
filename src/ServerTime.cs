/*
 * Shows, in a centered strip at the top of the screen, server time minus the local
 * Environment.TickCount in milliseconds, plus a button that fetches a new server timestamp.
 */
using System;
using UnityEngine;

public class ServerTime : MonoBehaviour
{
    //GUILayout ブロック作成
    void OnGUI()
    {
        GUILayout.BeginArea(new Rect((Screen.width / 2) - 100, 0, 200, 30));
        GUILayout.Label(string.Format("Time Offset: {0}", PhotonNetwork.networkingPeer.ServerTimeInMilliSeconds - Environment.TickCount));
        if (GUILayout.Button("fetch"))
        {
            PhotonNetwork.FetchServerTimestamp();
        }
        GUILayout.EndArea();
    }
}
