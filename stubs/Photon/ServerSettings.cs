// Stand-in for PUN classic's ServerSettings (PhotonNetwork.PhotonServerSettings, the PhotonServerSettings asset):
// the application id and port the game passes to PhotonNetwork.Connect. The local room server needs neither, so
// they are plain values nobody fills in.
public class ServerSettings
{
	public string AppID = string.Empty;
	public int ServerPort;
}
