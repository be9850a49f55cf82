/*
 * Runs a boss turret that fires spawning projectiles and retreats underground when badly hurt. On
 * enable it shows the drill effect for 5 seconds, then turns on the booster. Each frame it drops
 * spawns that are gone or inactive and picks the spawning projectile unless the cap or a level
 * count above 100 enemies is reached. On the master client, falling below the flee threshold
 * reports a kill, starts Retract and tells other clients to retract too. Retract animates, drops a
 * score pickup, hands remaining health to nextTurret and deactivates this turret.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GlacentoTower : MonoBehaviour {
    TurretAI turret;
    ProjectileAttack proj;

    public GameObject escapingBrain;

    /// <summary>
    /// For example 30 with maxHealth 1000 starts the retreat once health drops below 300.
    /// </summary>
    public int fleeHPPercentage;

    public int maxSpawns = 5;
    List<GameObject> spawns = new List<GameObject>();

    public Projectile spawnProjectile;
    public Projectile nonSpawnProjectile;

    public ParticleSystem drillFX;
    public GlacentoDigging digEffect;

    Booster booster;

    public AudioSource retractSound;

    public TurretAI nextTurret;

    void Awake() {
        turret = GetComponent<TurretAI>();
        proj = GetComponent<ProjectileAttack>();

        if (escapingBrain) escapingBrain.SetActive(false);

        booster = GetComponent<Booster>();
        booster.enabled = false;
    }

    void OnDisable() {
    }
    void OnEnable() {
        StartCoroutine(Startup());
    }

    IEnumerator Startup() {
        drillFX.enableEmission = true;
        yield return new WaitForSeconds(5f);
        drillFX.enableEmission = false;
        booster.enabled = true;
    }

    void Update() {
        var newSpawns = new List<GameObject>();
        foreach (var ob in spawns) {
            if (ob && ob.activeInHierarchy) {
                newSpawns.Add(ob);
            }
        }
        spawns = newSpawns;
        if (spawns.Count >= maxSpawns || Level.instance.GetEnemyCount() > 100) {
            proj.projectilePrefab = nonSpawnProjectile;
        } else {
            proj.projectilePrefab = spawnProjectile;
        }


        // Retract sets invulnerable before its first yield, so this check starts the retreat only
        // once.
        if (NetworkManager.isMaster && !turret.invulnerable) {
            if (turret.healthAssigned && turret.health < turret.maxHealth * fleeHPPercentage / 100f) {
                GameEventManager.instance.OnKill(GetComponent<Item>());
                StartCoroutine(Retract());
                turret.photonView.RPC("RPCTowerRetract", PhotonTargets.Others);

            }

        }
    }

    public void OnMissileSpawn(GameObject ob) {
        var newSpawns = new List<GameObject>();
        foreach (var ob2 in spawns) {
            if (ob2 && ob2.activeInHierarchy) {
                newSpawns.Add(ob2);
            }
        }
        // A spawn arriving when the cap is already reached is recycled at once instead of tracked.
        if (newSpawns.Count < maxSpawns) {
            newSpawns.Add(ob);
        } else {
            RecycleManager.instance.Recycle(ob);
        }
        spawns = newSpawns;
    }

    [RPC]
    public void RPCTowerRetract() {
        Debug.Log("RPC RETRACT");
        StartCoroutine(Retract());
    }
    IEnumerator Retract() {
        Debug.Log("RETRACTING TOWER");
        if (retractSound) retractSound.Play();

        turret.invulnerable = true;
        turret.enabled = false;
        var time = turret.animQueue.Play("drill back down");
        // Waits until 2 seconds before the animation ends; a 6 second clip gives a 4 second wait.
        yield return new WaitForSeconds(time - 2f);
        Debug.LogWarning("GLACENTO BOOSTER DISABLE");
        booster.Disable();
        drillFX.enableEmission = true;
        yield return new WaitForSeconds(3f);
        // A killScore of 100 yields a pickup worth floor(33.3) = 33.
        Level.instance.CreateScorePickup(Mathf.FloorToInt(turret.killScore / 3f), transform.position, null);
        drillFX.enableEmission = false;


        if (nextTurret) {
            if (digEffect) {
                digEffect.target = nextTurret.transform;
                digEffect.gameObject.SetActive(true);
            }
            // The next turret starts at the same share of health; 450 of 1500 gives 30 percent.
            nextTurret.startingHealthPercentage = Mathf.FloorToInt(100f * turret.health / turret.maxHealth);
        }


        turret.gameObject.SetActive(false);
    }

    /// <summary>
    /// Reveals the brain object that Awake hid.
    /// </summary>
    public void OnExploded() {
        Debug.Log("WOO EXPLODED");
        if (escapingBrain) escapingBrain.SetActive(true);
    }
}
