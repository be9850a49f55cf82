/*
 * Holds scene-wide shared assets, tuning values and layer masks, reached through a static
 * instance. Awake claims the instance, while the getter falls back to searching the scene if it is
 * read before any Awake has run. The GUI skin is copied from its prefab the first time it is read.
 * Each frame Update turns the AI path queue length into a speed factor.
 */
using UnityEngine;

public class ObjectManager : MonoBehaviour
{
    public static ObjectManager _instance;
    public static ObjectManager instance
    {
        get
        {
            // Finds the object only while no instance is stored; after that the stored reference
            // is reused.
            if (_instance == null)
                _instance = FindObjectOfType(typeof(ObjectManager)) as ObjectManager;

            return _instance;
        }
    }

    public Texture2D healthBar;
    public Texture2D upgrading;
    public Texture2D growBar;
    public Texture2D deadPlayerArrow;
    public Texture2D turretSpeaking;
    public Texture2D missing;
    public AnimationCurve speechIndicatorAlphaCurve;
    public AnimationCurve speechIndicatorMovementCurve;
    public AnimationCurve pickupFailCurve;
    public AnimationCurve bagFullAlphaCurve;
    public AnimationCurve turretUpgradeAvailableAlphaCurve;
    public AnimationCurve damageParticleLifetimeCurve;
    public AnimationCurve damageParticleSizeCurve;
    public AnimationCurve damageParticleRateCurve;
    public Texture2D damageIndicator;
    public Texture2D hostIcon;
    public UpgradeScaffold upgradeScaffold;

    [Comment("How high pickups arc when being collected")]
    public float pickupArcHeight = 3f;

    [Comment("Amount of kickback to monsters based on damage/maxHealth multiplied by this")]
    public float kickbackMultiplier = 5f;
    [Comment("Amount of kickback to players based on damage/maxHealth multiplied by this")]
    public float playerKickbackMultiplier = 5f;
    [Comment("Amount of kickback to players when firing on weapon damage/maxHealth multiplied by this")]
    public float playerFireKickbackMultiplier = 1f;
    [Comment("Speed at which the kickback velocity decays, reduce this to make it more slidey")]
    public float kickbackDecaySpeed = 10f;

    [Comment("EDITOR ONLY: Disable the font scaling so changes to GUI skin can be seen while game is playing in editor.")]
    public bool disableFontScaling = false;

    public GUISkin prefabSkin;
    GUISkin _skin;
    public GUISkin skinSmall;
    public Color interactableOutlineColour = Color.black;
    public Color attackableOutlineColour = Color.red;
    public float outlineWidth = 0.1f;

    public GameObject splatterEffects;

    public Pickup seedObject;
    public PickupGFX seedGFXObject;

    /// <summary>
    /// Masks used for targeting, line of sight and blocking deployment.
    /// </summary>
    public LayerMask inexactTargettingMask;
    public LayerMask seeThroughMask;
    public LayerMask fireThroughMask;
    public LayerMask friendlyLOSIgnore;
    public LayerMask enemyLOSIgnore;
    public LayerMask blockDeployMask;

    public TurretControlHighlight turretControlHighlight;
    public RangeIndicator turretRangeIndicatorPrefab;

    public GameObject pickup3dSound;
    public GameObject pickupScoreSound;
    public GameObject shuttleCollectStrawberrySound;
    public GameObject turretConnectEffect;
    public GameObject turretDisconnectEffect;
    public GameObject paintSound;
    public GameObject decalStampSound;
    public GameObject clothingStandSound;

    public PickupResearchBlueprint researchBlueprintPickupPrefab;

    public PlayerPet[] petRobots;

    public Pickup resourcePickup;

    public AnimationCurve itemGlowActivePulseCurve;
    public AnimationCurve itemGlowInactivePulseCurve;

    public DamageFloatText damageFloatText;
    public Pickup fruitPrefab;
    public ScorePickup scorePickupPrefab;
    public Rect blissBoostRect;
    public Texture2D blissBoosted;
    public Rect needBlissToHealRect;
    public Texture2D needBlissToHeal;
    public Color blissBoostedColour = Color.cyan;
    public Color needBlissToHealColour = Color.white;
    public AnimationCurve healthBarScaleCurveX;
    public AnimationCurve healthBarScaleCurveY;
    public GameObject klaxon;

    public AnimationCurve laserScaleCurve;
    public AnimationCurve laserAlphaCurve;

    public float badBlissDamageFrequency = 3f;
    public float badBlissDamage = 5f;
    public float badBlissEffectFrequency = 2f;

    /// <summary>
    /// Recomputed every frame by Update; its value stays between 1 and 2.
    /// </summary>
    internal float aiSpeedMultiplier = 1.0f;

    public GUISkin skin {
        get {
            // The first read copies prefabSkin with Instantiate, so later changes to the skin
            // affect the copy and not the assigned asset.
            if (_skin == null) {
                _skin = Instantiate(prefabSkin) as GUISkin;
            }
            return _skin;
        }
    }

    public void Update() {
        // With 150 pending paths, (150 - 100) / 100 = 0.5 and the factor is 1.5; at 100 or fewer
        // it is 1, and at 200 or more it is capped at 2.
        aiSpeedMultiplier = 1 + Mathf.Clamp01((AI.pathPending.Count - 100) / 100f);
    }

    public void Awake() {
        // Overrides any instance the getter found earlier.
        _instance = this;
    }
}
