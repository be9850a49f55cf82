// Stand-in for PUN classic's ViewSynchronization (PhotonView.synchronization). The game only switches a view's
// synchronization Off; with no remote peers nothing is ever serialized here anyway.
public enum ViewSynchronization
{
	Off
}
