// Stand-in for PUN classic's PhotonMessageInfo: the trailing argument an [RPC] method may take, saying who sent
// the call. Every RPC here runs locally, so the sender is the local player (PhotonNetwork.player).
public class PhotonMessageInfo
{
	public PhotonPlayer sender;

	internal PhotonMessageInfo(PhotonPlayer sender)
	{
		this.sender = sender;
	}
}
