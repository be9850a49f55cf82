/*
 * A crate that bobs and spins. On the master client it hands out its rewards when a player body
 * enters its trigger: a shop deployable, a prefab deployable, healing, and rail and armour levels.
 * Other clients receive an RPC with the player's view id and repeat the prefab deployable, the
 * effect and the recycling. A crate holding a shop deployable is refused while the player still
 * stores one, and it can show a floating warning in OnGUI. OnReviveRecycled resets the trigger so
 * a recycled crate can be collected again.
 */
using UnityEngine;
using System.Collections.Generic;

public class RobotUpgradePickup : Item {

	/// <summary>
	/// Each pickup adds itself once, in Start.
	/// </summary>
	internal static List<RobotUpgradePickup> allPickups = new List<RobotUpgradePickup>();
	public GameObject effects;
	private bool triggered = false;
	public int healAmount = 200;
	public int multiTurretLevel = 0;
	public int armourLevel = 0;

	/// <summary>
	/// These set the bob amplitude and rate. With 0.25 and 4, the crate moves ±0.25 units with a
	/// period of about 1.57 s.
	/// </summary>
	private float movement = 0.25f;
	private float moveSpeed = 4f;
	public bool rotate = true;
	private Vector3 pos;
	private float startTime;
    public bool showPickupWarning = false;
    [Comment("Base name of shop purchaseable deployable")]
    public string deployable = "";
    [Comment("Other deploybles (non-buyable), prefab")]
    public Deployable deployablePrefab; //other, non-buyable reusable deployables
	private PhotonView photonView;
    private bool showMessage;
    private bool hideMessage;
    private float messageShowTime;

	void Start () {
		pos = transform.position;
		startTime = NetworkManager.time;
		photonView = GetComponent<PhotonView>();
		allPickups.Add(this);
	}
	
	void Update () {
		if (rotate) {
			// pos is captured in Start, so the crate bobs around its spawn height. Setting rotate
			// to false stops both the bob and the spin.
			transform.position = pos + Mathf.Sin((NetworkManager.time - startTime) * moveSpeed) * movement * Vector3.up;
			transform.Rotate(Vector3.one);
		}
	}

	void OnTriggerEnter (Collider col) {
		// Only the master decides collection, and the triggered flag blocks repeat entries until
		// recycling resets it.
		if (triggered) return;
		if (NetworkManager.isMaster && col.attachedRigidbody && col.gameObject.layer == LayerMask.NameToLayer("PLAYER")) {
			var player = col.attachedRigidbody.GetComponent<Player>();
			if (player) {
                if (deployable != null && deployable != "") {
                    // A player who already stores a deployable is turned away and the crate stays.
                    // Each refused entry restarts the warning timer.
                    if (player.deployables.deployablesStored > 0) {
                        if (showPickupWarning) {
                            showMessage = true;
                            hideMessage = false;
                            messageShowTime = NetworkManager.time;
                        }
                        return;
                    }
                    Shop.instance.CollectDeployable(deployable, transform, player);
                }
                var did = -1;
				if (deployablePrefab) {
					var deployableObject = RecycleManager.instance.InstantiateGameObject(deployablePrefab.gameObject, transform.position, transform.rotation);
					// This local Deployable component is unrelated to the deployable name field
					// checked above.
					var deployable = deployableObject.GetComponent<Deployable>();
					player.deployables.AddDeployable(deployable);
					GameEventManager.instance.OnPlayerChange(player);
				}

				// triggered is set only after the deployable check, so a refused player can try
				// again later.
				triggered = true;
				if (healAmount > 0) player.Heal((float)healAmount);
				if (multiTurretLevel > 0) {
					Shop.instance.CollectRail(multiTurretLevel, player);
				}
				if (armourLevel > 0) {
					Shop.instance.CollectSpiderArmour(armourLevel, player);
				}
				if (effects) RecycleManager.instance.InstantiateGameObject(effects, transform.position, transform.rotation);
				if (NetworkManager.connected) {
					// Clients use the player's view id to find who receives the deployable.
					photonView.RPC("RPCCollect", PhotonTargets.Others,
						player.photonView.viewID, did);
				}
				RecycleManager.instance.Recycle(gameObject, true);
			}
		}
	}

	[RPC]
	public void RPCCollect (int playerID, int deployableID) {
		if (deployablePrefab) {
			var foundID = PhotonView.Find(playerID);
			var player = foundID.GetComponent<Player>();

			var deployableObject = RecycleManager.instance.InstantiateGameObject(deployablePrefab.gameObject, transform.position, transform.rotation, deployableID);
			var deployable = deployableObject.GetComponent<Deployable>();
			player.deployables.AddDeployable(deployable);
		}
		if (effects) RecycleManager.instance.InstantiateGameObject(effects, transform.position, transform.rotation);
		RecycleManager.instance.Recycle(gameObject, true);
	}

	/// <summary>
	/// A recycled crate restarts its bob phase and can be collected again.
	/// </summary>
	void OnReviveRecycled () {
		triggered = false;
		startTime = NetworkManager.time;
	}

    /// <summary>
    /// The warning grows along the expand curve from messageShowTime. After 2 seconds hideMessage
    /// is set and the shrink curve is read at the same elapsed time, from 2 s onward. Once it gives
    /// zero or less, the message stops.
    /// </summary>
    void OnGUI() {
        if (showMessage) {
            GUI.skin = ObjectManager.instance.skin;
            var rtStyle = GUI.skin.GetStyle("warning message");

            var text = new GUIContent("Deploy before picking up crate");
            float minSize, maxSize;
            rtStyle.CalcMinMaxWidth(text, out minSize, out maxSize);
		
			// The GUI matrix is saved and restored so the scaling does not affect later GUI
			// drawing.
			var preMatrix = GUI.matrix;

            // The width is the style's maximum width for the text, and the height is 64 times the
            // GUI scale.
            var r = McTools.WorldToGUIRectAnchored(transform.position, maxSize, 64f * XGUI.gscale,
                AnchorPosition.Above);
            var sf = GameGUIManager.instance.infoButtonExpandCurve.Evaluate(NetworkManager.time - messageShowTime);
            if (hideMessage) {
                sf = GameGUIManager.instance.infoButtonShrinkCurve.Evaluate(NetworkManager.time - messageShowTime);
                if (sf > 0f) {
			        GUIUtility.ScaleAroundPivot(new Vector2(sf, sf), r.center);
                    GUI.Label(r, text, rtStyle);
                } else {
                    showMessage = hideMessage = false;
                }
            } else {
                if (NetworkManager.time - messageShowTime > 2f) {
                    hideMessage = true;
                }
    			GUIUtility.ScaleAroundPivot(new Vector2(sf, sf), r.center);
                GUI.Label(r, text, rtStyle);
            }

			GUI.matrix = preMatrix;

        }
	}
}
