/*
 * Serializable data for a buyable consumable: its text, research name, cost, GUI position, icon,
 * spawned prefab, limits, and batch and reuse settings.
 */
using UnityEngine;



[System.Serializable]
public class Consumable {
    public string name;
    public string description;
    public string research;
    public int cost;
    public Vector2 guiPosition;
    public Texture2D icon;
    public GameObject prefab;
    public int instantiationLimit;
    public bool refundNonDestroyed = false;

    public int perBatch = 1;
    public float reuseTime = 1;
}
