/*
 * Serializable data for upgrade modules and the sockets that hold them, with enums for module
 * colours and socket shapes. A socket records whether it holds a module, where it is drawn and its
 * socket type.
 */
using System;
using UnityEngine;

[Serializable]
public class UpgradeModule {
    public string name;
    public string description;

    public Color color;

    public Texture2D icon;

    public float power = 1;

    public enum MODULE_COLOUR
    {
        RED,
        GREEN,
        BLACK,
        BLUE
    }

    public enum MODULE_SOCKET_TYPE
    {
        OVAL,
        SQUARE,
        TRIANGLE
    }


}

[Serializable]
public class UpgradeModuleSocket
{
    /// <summary>
    /// Stored separately from module, so it is what says whether the socket is filled.
    /// </summary>
    public bool hasModule;
    public UpgradeModule module;
    public Rect position;
    public Texture2D emptySocketIcon;

    public UpgradeModule.MODULE_SOCKET_TYPE socketType;

    public string name = string.Empty;
}
