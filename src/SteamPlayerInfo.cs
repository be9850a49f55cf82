using UnityEngine;
using ManagedSteam.SteamTypes;

/// <summary>
/// A Steam friend as an invite shows them: their id, persona name and small avatar.
/// </summary>
public class SteamPlayerInfo {
	public SteamID		steamID;
	public string		name;
	public Texture2D	avatar;
}
