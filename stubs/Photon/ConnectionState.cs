// Stand-in for PUN classic's ConnectionState (PhotonNetwork.connectionState). Connecting and disconnecting
// take effect at once here, so the state is Disconnected or Connected; the game also waits on Disconnecting.
public enum ConnectionState
{
	Disconnected,
	Connected,
	Disconnecting
}
