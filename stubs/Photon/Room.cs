// Stand-in for PUN classic's Room (PhotonNetwork.room): the room the local player is in. The room server here keeps
// its rooms on this machine (PhotonNetwork's room list); a room holds its players, the master client and the custom
// properties (SetCustomProperties merges), and lists the properties named at creation in the lobby.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class Room : RoomInfo
{
	internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();
	internal PhotonPlayer master;
	internal string[] propsListedInLobby;

	internal Room(string name, bool isVisible, bool isOpen, int maxPlayers, Hashtable customRoomProperties, string[] propsToListInLobby)
		: base(name)
	{
		visibleField = isVisible;
		openField = isOpen;
		maxPlayersField = maxPlayers;
		propsListedInLobby = propsToListInLobby;
		MergeProperties(customPropertiesField, customRoomProperties);
	}

	/// <summary>Merges the given properties into the room's: a null value removes the key.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		MergeProperties(customPropertiesField, propertiesToSet);
	}

	internal bool IsFull
	{
		get { return maxPlayersField > 0 && players.Count >= maxPlayersField; }
	}

	internal void AddPlayer(PhotonPlayer p)
	{
		if (!players.Contains(p)) players.Add(p);
		if (master == null) master = p;
		playerCountField = players.Count;
	}

	internal void RemovePlayer(PhotonPlayer p)
	{
		players.Remove(p);
		if (master == p) master = players.Count > 0 ? players[0] : null;
		playerCountField = players.Count;
	}

	/// <summary>What the lobby shows of this room: a copy holding only the properties listed in the lobby.</summary>
	internal RoomInfo LobbyEntry()
	{
		RoomInfo info = new RoomInfo(nameField);
		info.playerCountField = playerCountField;
		info.maxPlayersField = maxPlayersField;
		info.openField = openField;
		info.visibleField = visibleField;
		if (propsListedInLobby != null)
			foreach (string key in propsListedInLobby)
				if (customPropertiesField.ContainsKey(key)) info.customPropertiesField[key] = customPropertiesField[key];
		return info;
	}

	internal static void MergeProperties(Hashtable target, Hashtable toSet)
	{
		if (toSet == null) return;
		foreach (KeyValuePair<object, object> entry in new List<KeyValuePair<object, object>>(toSet))
		{
			if (entry.Value == null) target.Remove(entry.Key);
			else target[entry.Key] = entry.Value;
		}
	}
}
