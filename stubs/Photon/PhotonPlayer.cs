// Stand-in for PUN classic's PhotonPlayer: a player in a room (ID, name, custom properties). The room server here
// keeps everything on this machine, so the only player there is is the local one, PhotonNetwork.player (ID 1).
using ExitGames.Client.Photon;

public class PhotonPlayer
{
	readonly int actorID;
	readonly bool local;
	string nameField = string.Empty;
	readonly Hashtable properties = new Hashtable();

	internal PhotonPlayer(bool isLocal, int actorID, string name)
	{
		this.local = isLocal;
		this.actorID = actorID;
		this.nameField = name ?? string.Empty;
	}

	public int ID { get { return actorID; } }

	public string name
	{
		get { return nameField; }
		set { nameField = value ?? string.Empty; }
	}

	public bool isLocal { get { return local; } }

	/// <summary>True when this player is the master client of the room the local player is in.</summary>
	public bool isMasterClient
	{
		get
		{
			Room room = PhotonNetwork.room;
			return room != null && room.master == this;
		}
	}

	/// <summary>The player's custom properties, as set with SetCustomProperties.</summary>
	public Hashtable customProperties { get { return properties; } }

	/// <summary>Merges the given properties into this player's: a null value removes the key.</summary>
	public void SetCustomProperties(Hashtable propertiesToSet)
	{
		Room.MergeProperties(properties, propertiesToSet);
	}

	/// <summary>The player with this ID in the current room, or the local player; null for anyone else.</summary>
	public static PhotonPlayer Find(int ID)
	{
		Room room = PhotonNetwork.room;
		if (room != null)
		{
			foreach (PhotonPlayer p in room.players)
				if (p.ID == ID) return p;
		}
		PhotonPlayer me = PhotonNetwork.player;
		return me.ID == ID ? me : null;
	}

	public override string ToString()
	{
		return "#" + actorID.ToString("00") + " '" + nameField + "'";
	}
}
