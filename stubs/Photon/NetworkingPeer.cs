// Stand-in for PUN classic's NetworkingPeer (PhotonNetwork.networkingPeer), the connection to the server. Here the
// server is on this machine: nothing waits to be sent, the server clock is PhotonNetwork.time, and no errors are
// counted.
public class NetworkingPeer
{
	internal NetworkingPeer()
	{
	}

	/// <summary>Nothing is ever queued for sending to a local server, so there is nothing left to send.</summary>
	public bool SendOutgoingCommands()
	{
		return false;
	}

	/// <summary>The room server's clock in milliseconds (PhotonNetwork.time).</summary>
	public int ServerTimeInMilliSeconds
	{
		get { return (int)(long)(PhotonNetwork.time * 1000.0); }
	}

	/// <summary>The local server reports no errors, so there is no error count to clear.</summary>
	public static void ClearErrorCount()
	{
	}
}
