/*
 * Runs one research station. On start it looks up its research entry and power cable by
 * researchName and fills in the cost, description and stat texts, then sets its visible state one
 * frame later. UpdateGeometry asks ResearchResourceManager which state applies (no blueprint,
 * locked, affordable or researched) and switches the matching objects, the upgrade button and the
 * cable power. Clicking the pod opens a zoomed info panel and plays an audio description, and
 * pressing the upgrade button runs the research. Once the research is done, the master client
 * spawns the prefab on the turntable and tells the other clients by RPC to create their copy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResearchPod : GameEventListener {

    public GameObject prefab;
    public string researchName;

    [Comment("Where to anchor the interact button UI")]
    public Transform interactionTransform; //where to display the interact button for this panel
    [Comment("Where to anchor the close button when zoomed in")]
    public Transform closeTransform; //where to display the close button for this panel when zoomed in

    public Animator button;
    public Animator padLock;
    public Transform interactCenter;

    public GameObject availableUpgrade;
    public GameObject notEnoughDiamond;
    public GameObject upgradeCost;
    public GameObject noBlueprint;
    public GameObject researchedGUI;
    public GameObject notEnoughDiamondsFoReal;

    public Animation pod;
    public List<TextMesh> costs;
    public MultilineToTextMesh description;

    public GameObject armor;
    public GameObject range;
    public GameObject power;
    public TextMesh armorText;
    public TextMesh rangeText;
    public TextMesh powerText;

    public Transform instanceTurnTable;
    public AudioSource audio;

    private PhotonView photonView;
    private ResearchPowerCable powerCable;
    private Research research;
    private OnInteractSendMessage buttonInteract;
    private TurretBase mount;
    private GameGUIManager.InfoButton infoButton;

    private bool inRange = false;

    private ParticleSystem researchEffect;

    /// <summary>
    /// Start is a coroutine so that UpdateGeometry runs one frame after the lookups below, not in
    /// the same frame.
    /// </summary>
    IEnumerator Start() {

        mount = GetComponent<TurretBase>();
        // The mount stays disabled until CreateInstance hands it a spawned turret.
        if (mount) mount.enabled = false;

		photonView = GetComponent<PhotonView>();
		researchEffect = instanceTurnTable.GetComponent<ParticleSystem>();
        buttonInteract = button.GetComponent<OnInteractSendMessage>();
        research = ResearchResourceManager.instance.GetResearch(researchName);
        // A missing research or cable is only logged, and setup carries on.
        if (research == null) Debug.LogError("No research found for '" + researchName + "' in " + name);
        powerCable = ResearchPowerCable.Find(researchName);
        if (!powerCable) Debug.LogError("No power cable found for '" + researchName + "' in " + name);

        costs.ForEach(c => c.text = research.cost.ToString());
        description.SetText(Localization.instance.Get(research.name) + "\n\n" + Localization.instance.Get("G" + research.name));
        armorText.text = research.armourVal.ToString();
        rangeText.text = research.rangeVal.ToString();
        powerText.text = research.powerVal.ToString();
        // A negative stat value hides that stat's panel, while zero is still shown.
        armor.SetActive(research.armourVal >= 0);
        range.SetActive(research.rangeVal >= 0);
        power.SetActive(research.powerVal >= 0);

		yield return null;

        UpdateGeometry();
    }

    /// <summary>
    /// Opens the info panel only when no zoom is already active, and skips any dialogue that is
    /// playing first.
    /// </summary>
    public void XOnMouseUp() {
        if (!GameGUIManager.instance.infoZoomActive) {
            if (DialogueManager.instance.playing)
                DialogueManager.instance.SkipDialogue();
            
            ShowSign();
            Interaction.instance.interactLock = true;
        }
    }

    /// <summary>
    /// The info button is created on the first click and reused after that. The upgrade button
    /// appears only while availableUpgrade is active, which UpdateGeometry sets only when the
    /// research is affordable and not yet done.
    /// </summary>
    void ShowSign() {
        if (infoButton == null) {
            infoButton = GameGUIManager.instance.AddInfoButton(interactionTransform, Vector3.zero, null, 2f, null, true, closeTransform);
			infoButton.slowTime = false;
        }
        GameGUIManager.instance.PressInfoButton(infoButton, false, true);
        if (availableUpgrade.activeInHierarchy) {
            button.SetTrigger("show");
            button.collider.enabled = true;
        }
        Invoke("PlayAudioDescription", 0.5f);
    }

    /// <summary>
    /// Fetches the research again by name instead of using the cached field.
    /// </summary>
    void PlayAudioDescription() {
        audio.clip = ResearchResourceManager.instance.GetResearch(researchName).descriptionAudio;
        audio.Play();
    }

    /// <summary>
    /// While no zoom is active, each frame registers the pod as interactable when the player is
    /// within UIInteractDistance of interactCenter, and updates the cursor if the mouse is over
    /// this object's rigidbody.
    /// </summary>
    void Update() {
        if (!GameGUIManager.instance.infoZoomActive) {
            inRange = (Player.me.transform.position - interactCenter.position).magnitude < Interaction.instance.UIInteractDistance;
            if (inRange) Interaction.instance.AddInteractable(this, interactionTransform, false);
            var mouseTarget = Interaction.instance.mouseOverTarget == rigidbody;
            if (mouseTarget) {
                CustomCursor.instance.Interact(inRange);
            }
        }
        // Once the zoom has closed, an upgrade button still in its show state is told to hide and
        // its collider is turned off.
        if (button.GetCurrentAnimatorStateInfo(0).IsName("show") && !GameGUIManager.instance.infoZoomActive) {
            button.SetTrigger("hide");
            button.collider.enabled = false;
        }
    }

    public override void OnResearched(Research r) {
        base.OnResearched(r);
        UpdateGeometry();
    }

    /// <summary>
    /// Each collect stops and restarts the one-second delay, so a burst of pickups leads to a
    /// single UpdateGeometry one second after the last one.
    /// </summary>
    public override void OnPlayerCollect(Item collected, Transform collector) {
        base.OnPlayerCollect(collected, collector);
        StopCoroutine("DelayUpdateGeometry");
        StartCoroutine("DelayUpdateGeometry");
    }

    IEnumerator DelayUpdateGeometry() {
        yield return new WaitForSeconds(1f);
        UpdateGeometry();
    }

    /// <summary>
    /// Chooses the state. Without blueprints: the no-blueprint animation, padlock and sign. With
    /// blueprints but no prerequisites: the padlock only. Already researched: the research
    /// animation, the researched GUI and the turntable instance. If resource is at least cost: the
    /// unlock animation and the upgrade button. Otherwise: the lock animation, padlock and
    /// not-enough-diamond signs. For example, with a cost of 50, a resource of 49 falls into the
    /// last case and 50 into the affordable one.
    /// </summary>
    void UpdateGeometry() {
        var researchUpgradeAvailable = false;
        var showUpgradeCost = true;
        var showNotEnoughDiamond = false;
        var showPadLock = false;
        // These two locals share names with fields, and the fields are reached through this.
        // further down.
        var noBlueprint = false;
        var researchedGUI = false;

        if (ResearchResourceManager.instance.HaveBlueprints(research)) {
            // The blueprinting animation is replaced by a later Play in every inner case except
            // missing prerequisites.
            pod.Play("blueprinting");
            if (ResearchResourceManager.instance.HavePrerequisites(research)) {
                if (ResearchResourceManager.instance.IsResearched(research.name)) {
                    showUpgradeCost = false;
                    // The unlock trigger is sent only if the padlock is currently shown.
                    if (padLock.gameObject.activeInHierarchy)
                        padLock.SetTrigger("unlock");
                    pod.Play("research");
                    researchedGUI = true;
                }
				else if (ResearchResourceManager.instance.resource >= research.cost) {
                    pod.Play("unlock");
                    researchUpgradeAvailable = true;
                    showUpgradeCost = true;
                }
                else {
                    showUpgradeCost = false;
                    showNotEnoughDiamond = true;
                    showPadLock = true;
                    pod.Play("lock");
                }
            }
            else {
                showPadLock = true;
            }
        }
        else {
            pod.Play("no blueprint");
            showPadLock = true;
            noBlueprint = true;
        }

        upgradeCost.SetActive(showUpgradeCost);
        // The button object, the availableUpgrade marker, the interact handler and the cable power
        // all follow the same affordable flag.
        button.gameObject.SetActive(researchUpgradeAvailable);
        availableUpgrade.SetActive(researchUpgradeAvailable);
        notEnoughDiamond.SetActive(showNotEnoughDiamond);
        notEnoughDiamondsFoReal.SetActive(showNotEnoughDiamond);
        padLock.gameObject.SetActive(showPadLock);
        this.noBlueprint.SetActive(noBlueprint);
        buttonInteract.enabled = researchUpgradeAvailable;
        instanceTurnTable.gameObject.SetActive(researchedGUI);
        this.researchedGUI.SetActive(researchedGUI);
        if (researchedGUI)
            CreateInstance();
        // The cable is lit only while the research is affordable but not yet done.
        if (powerCable)
            powerCable.SetPowered(researchUpgradeAvailable);
    }

    /// <summary>
    /// The press animation plays even when DoResearch refuses. The effect and the zoom close happen
    /// only when it succeeds.
    /// </summary>
    void OnClickButton() {
        button.SetTrigger("press");
        if (!ResearchResourceManager.instance.DoResearch(research)) return;

        researchEffect.Play();
		GameGUIManager.instance.CloseZoom(true);
    }

    /// <summary>
    /// Only the master spawns, and only while the turntable is empty, so repeated UpdateGeometry
    /// calls in the researched state do not stack copies. A spawned turret is handed to the mount,
    /// which is then enabled. When connected, the new object's PhotonView id is sent to the other
    /// clients.
    /// </summary>
    void CreateInstance() {
        if (!NetworkManager.isMaster) return;
        if (instanceTurnTable.childCount != 0) return;
        var g = RecycleManager.instance.InstantiateGameObject(prefab);
        Debug.Log("G: " + g);
        g.transform.parent = instanceTurnTable;
        g.transform.localPosition = Vector3.zero;
        g.transform.localRotation = Quaternion.identity;
        var turret = g.GetComponent<TurretAI>();
        if (turret && mount) {
            mount.turret = turret;
            mount.enabled = true;
        }

        if (NetworkManager.connected) {
            var pv = g.GetComponent<PhotonView>();
            photonView.RPC("RPCCreateInstance", PhotonTargets.Others, pv.viewID);
        }
    }

    /// <summary>
    /// Runs on the other clients. It creates the prefab at the turntable's pose with the view id
    /// received from the master, parents it, and links its turret to the mount without enabling the
    /// mount.
    /// </summary>
    [RPC]
    void RPCCreateInstance(int viewID) {
        var g = RecycleManager.instance.InstantiateGameObject(prefab, instanceTurnTable.transform.position, instanceTurnTable.transform.rotation, viewID);
        Debug.Log("G: " + g);
        g.transform.parent = instanceTurnTable;
        var turret = g.GetComponent<TurretAI>();
        if (turret) {
            var tB = GetComponent<TurretBase>();
            if (tB)
                tB.turret = turret;
        }
    }

}
