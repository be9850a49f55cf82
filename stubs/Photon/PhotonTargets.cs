// Stand-in for PUN classic's PhotonTargets: who a PhotonView.RPC goes to. Here (see PhotonView.RPC)
// AllBuffered and MasterClient reach the local player, Others reach nobody, as no other player exists.
public enum PhotonTargets
{
	Others,
	MasterClient,
	AllBuffered
}
