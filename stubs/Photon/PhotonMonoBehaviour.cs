// Stand-in for PUN classic's Photon.MonoBehaviour: a MonoBehaviour with a photonView property (the PhotonView on
// the same GameObject).
namespace Photon
{
	public class MonoBehaviour : UnityEngine.MonoBehaviour
	{
		public PhotonView photonView
		{
			get { return GetComponent<PhotonView>(); }
		}
	}
}
