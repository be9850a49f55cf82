// Stand-in for PUN classic's RoomInfo: a room as the lobby lists it (PhotonNetwork.GetRoomList): name, player count,
// maximum players, open, visible, and the custom properties the room lists in the lobby. Room extends it.
using ExitGames.Client.Photon;

public class RoomInfo
{
	internal string nameField;
	internal Hashtable customPropertiesField = new Hashtable();
	internal int playerCountField;
	internal int maxPlayersField;
	internal bool openField = true;
	internal bool visibleField = true;

	internal RoomInfo(string name)
	{
		nameField = name;
	}

	public string name { get { return nameField; } }

	public int playerCount { get { return playerCountField; } }

	/// <summary>The most players the room takes; 0 means no limit.</summary>
	public int maxPlayers { get { return maxPlayersField; } }

	public bool open { get { return openField; } }

	public bool visible { get { return visibleField; } }

	public Hashtable customProperties { get { return customPropertiesField; } }

	public override string ToString()
	{
		return "Room: '" + nameField + "' " + (visibleField ? "visible" : "hidden") + "," + (openField ? "open" : "closed")
			+ " " + playerCountField + "/" + maxPlayersField + " players.";
	}
}
