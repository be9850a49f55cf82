/*
 * Sizes a score pickup by its value and plays a collection sound. SetScore maps the value to a
 * factor between minScore and maxScore, which sets the size, the spin time and later the sound
 * volume. Pickup collects locally and sends an RPC so other clients run the same DoPickup.
 */
using UnityEngine;

public class ScorePickup : MonoBehaviour {

	public float minScale = 0.5f;
	public float maxScale = 5f;
	public float maxScore = 1000f;
	public float minScore;
	public float minRot = 10f;
	public float maxRot = 60f;
	private float factor = 1f;
	private Pickup pickup;
	private PhotonView photonView;
	public TextMesh text;
	public ScorchMark scorchMark;

	void Awake () {
		pickup = GetComponent<Pickup>();
		photonView = GetComponent<PhotonView>();
	}

    public void SetScore(int val, GameObject _scorchMark) {
		// For example, val 500 with the defaults 0 and 1000 gives 0.5, a scale of 2.75 and a
		// rotTime of 35. Mathf.Lerp clamps the factor, so out-of-range values get the min or max
		// size, but the volume uses the factor unclamped.
		factor = (val - minScore) / (maxScore - minScore);
		pickup.scoreValue = val;
		text.text = val.ToString();
		pickup.rotTime = Mathf.Lerp(minRot, maxRot, factor);
		transform.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale, factor);
        if (_scorchMark) {
            scorchMark = _scorchMark.GetComponent<ScorchMark>();
        }
	}

	/// <summary>
	/// These are shared by all pickups. Picks less than a second apart raise the pitch by 1/24 plus
	/// up to 1/12 each, capped so the pitch tops out at 1.5. A one-second gap resets it to 0.5.
	/// </summary>
	static float lastPick = 0, pitchMod;
	void DoPickup () {
		if (NetworkManager.time - lastPick > 1f) {
			pitchMod = 0f;
		}
		else {
			pitchMod += 1f/24f + Random.value/12f;
			if (pitchMod > 1f) pitchMod = 1f;
		}
		lastPick = NetworkManager.time;
		Level.instance.AddScore(pickup.scoreValue, pickup.transform.position, false);
		var go = RecycleManager.instance.InstantiateGameObject(ObjectManager.instance.pickupScoreSound, pickup.transform.position, Quaternion.identity);
		go.audio.volume = factor + 0.1f;
		go.audio.pitch = 0.5f + pitchMod;
        // The linked mark is consumed and then cleared, so a later pickup by this object leaves it
        // alone.
        if (scorchMark) {
            scorchMark.Consume();
        }
        scorchMark = null;
		pickup.Consume();
	}

	public void Pickup () {
		DoPickup();
        if (NetworkManager.connected) {
			photonView.RPC("RPCScorePickup", PhotonTargets.Others);
		}
	}

	[RPC]
	public void RPCScorePickup() {
		DoPickup();
	}

}
