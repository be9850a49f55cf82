/*
 * Drives a boss enemy through stage methods that play animations, toggle drill particles, pause or
 * resume the wave generator, and enable or pause navigation. Navigation changes happen only on the
 * master client. While firingWeapon is false, the master fires its projectile attack every frame.
 * After IdleInShield sets it, Update instead picks between the spawning and non-spawning
 * projectile, based on how many recorded spawns are still active. On every client the shield drops
 * once all shield clamps are dead. SendNetworkState passes the waypoint index and shield state to
 * one player, who applies them through RPCBrainBugState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BrainBugController : MonoBehaviour
{
    AnimationQueue anim;
    SoundController sound;
    WaypointNavigator nav;
    public ParticleSystem drillFX;
    ProjectileAttack proj;
    public GameObject shield;
    Stats stats;
    bool firingWeapon;
    bool shieldUp;
    public float walkSpeed = 2;
    public Projectile spawnProjectile;
    public Projectile nonSpawnProjectile;
    public int maxSpawns = 5;
    /// <summary>
    /// Objects reported through OnMissileSpawn; Update prunes destroyed or inactive ones before
    /// counting them.
    /// </summary>
    List<GameObject> spawns = new List<GameObject>();

    /// <summary>
    /// The shield stays up until every entry is dead. An empty array drops it on the first Update
    /// after it rises.
    /// </summary>
    public Stats[] shieldClamps;

    void Awake()
    {
        proj = GetComponent<ProjectileAttack>();
        drillFX.enableEmission = false;
        anim = GetComponent<AnimationQueue>();
        nav = GetComponent<WaypointNavigator>();
        sound = GetComponent<SoundController>();
        stats = GetComponent<Stats>();
    }

    /// <summary>
    /// Hides the shield unless IdleInShield raised it before Start ran, for example through
    /// RPCBrainBugState.
    /// </summary>
    IEnumerator Start()
    {
        if (shield != null && !shieldUp)
        {
            shield.SetActive(false);
        }
        yield return null;
    }

    void SleepAndWait(float speed)
    {
        // Waves stay paused until PlantCrater resumes them.
        WaveGenerator.instance.Pause();
        anim.Play("asleep");
        if (NetworkManager.isMaster)
        {
            nav.enabled = false;
        }
    }

    void UndergroundAndWait(float speed)
    {
        anim.Play("underground");
        if (NetworkManager.isMaster)
        {
            nav.enabled = false;
        }
    }

    void Resume()
    {
        if (NetworkManager.isMaster)
        {
            nav.enabled = true;
        }
    }

    void DrillDry()
    {
        drillFX.enableEmission = true;
        if (NetworkManager.isMaster)
        {
            nav.enabled = true;
        }
    }

    /// <summary>
    /// Particles run only for the first second of the clip; the value anim.Play returns is used as
    /// the clip length.
    /// </summary>
    IEnumerator DrillOut()
    {
        float duration = anim.Play("drill out");
        yield return new WaitForSeconds(1);
        drillFX.enableEmission = false;
        yield return new WaitForSeconds(duration - 1);
        anim.PlayQueued("idle");
    }

    void WakeUp()
    {
        if (NetworkManager.isMaster)
        {
            nav.enabled = true;
        }
        sound.Play("wake up");
    }

    void Emerge(float speed)
    {
        anim.Play("emerge", speed, true);
        anim.PlayQueued("idle", speed, true, true);
    }
    void Idle(float speed)
    {
        anim.Play("idle");
    }

    void IdleInShield(float speed)
    {
        anim.Play("idle");
        shield.SetActive(true);
        shieldUp = true;
        stats.invulnerable = true;
        // Makes Update choose projectile prefabs instead of firing.
        firingWeapon = true;
        // Raises health to a quarter of max if it is lower. Example: max 400 and health 50 give
        // 100.
        if (stats.health < stats.maxHealth / 4f)
            stats.SetHealth(stats.maxHealth / 4f);
    }

    void Walk(float speed)
    {
        // Animation speed scales with movement: speed 4 with walkSpeed 2 plays the walk at double
        // speed.
        anim.Play("walk", speed / walkSpeed, true);
    }

    void Plant(float speed)
    {
        anim.Play("plant", speed);
        anim.PlayQueued("idle");
    }

    IEnumerator PlantCrater(float speed)
    {
        // Navigation is paused for the length of the plant clip; then the wave generator resumes
        // and spawners emerge.
        if (NetworkManager.isMaster)
        {
            nav.Pause();
        }
        yield return new WaitForSeconds(anim.Play("plant", speed));
        anim.PlayQueued("idle");     
        if (WaveGenerator.instance)
        {
            WaveGenerator.instance.Resume();
            WaveGenerator.instance.EmergeSpawners();
        }
        if (NetworkManager.isMaster)
        {
            nav.Resume();
        }
    }

    IEnumerator Burrow(float speed)
    {
        float duration = anim.Play("drill");
        yield return new WaitForSeconds(1);
        // Drill particles show from one second in until the clip ends.
        drillFX.enableEmission = true;
        yield return new WaitForSeconds(duration - 1);
        drillFX.enableEmission = false;
    }

    IEnumerator Deactivate(float speed)
    {
        // Recycling waits one frame after the call.
        yield return null;
        RecycleManager.instance.Recycle(gameObject);
    }

    void Jump()
    {
        sound.Play("jump");
        anim.Play("jump");
    }

    public void OnMissileSpawn(GameObject ob)
    {
        spawns.Add(ob);
    }

    void Update()
    {
        if (NetworkManager.isMaster)
        {
            if (proj != null)
            {
                if (firingWeapon == false)
                {
                    proj.UseAttack();
                }
                else
                {
                    // Builds a new list instead of removing inside foreach. Entries that are
                    // destroyed or inactive in the hierarchy are dropped.
                    List<GameObject> goodOnes = new List<GameObject>();
                    foreach (GameObject spawn in spawns)
                    {
                        if (spawn && spawn.activeInHierarchy)
                        {
                            goodOnes.Add(spawn);
                        }
                    }
                    spawns = goodOnes;
                    // Falls back to the non-spawning projectile at the spawn cap or above 100
                    // enemies. Example: maxSpawns 5 with 5 live spawns picks nonSpawnProjectile.
                    if (spawns.Count >= maxSpawns || Level.instance.GetEnemyCount() > 100)
                    {
                        proj.projectilePrefab = nonSpawnProjectile;
                    }
                    else
                    {
                        proj.projectilePrefab = spawnProjectile;
                    }
                }
            }
        }
        // Runs on every client, not only the master.
        if (shieldUp)
        {
            bool allDead = true;
            for (int i = 0; i < shieldClamps.Length; i++)
            {
                if (!shieldClamps[i].dead)
                {
                    allDead = false;
                }
            }

            if (allDead)
            {
                shieldUp = false;
                shield.SetActive(false);
                stats.invulnerable = false;
                // cannotDie is cleared too, so the bug can be killed once the shield is gone.
                stats.cannotDie = false;
            }
        }
    }

    /// <summary>
    /// Both RPCs target one player, letting that player match the waypoint and shield state.
    /// </summary>
    void SendNetworkState(PhotonPlayer otherPlayer)
    {
        PhotonView photonView = GetComponent<PhotonView>();
        photonView.RPC("RPCTriggerWaypoint", otherPlayer, nav.WPIndex);
        photonView.RPC("RPCBrainBugState", otherPlayer, shieldUp, stats.invulnerable, stats.cannotDie);
    }

    [RPC]
    public void RPCBrainBugState(bool shield, bool invul, bool cannotDie)
    {
        // The shield branch reuses IdleInShield, which sets invulnerable itself, so invul and
        // cannotDie are not applied there.
        if (shield)
            IdleInShield(1);
        else
        {
            // Stats is fetched here if it is not cached yet.
            if (!stats)
                stats = GetComponent<Stats>();
            if (stats)
            {
                stats.invulnerable = invul;
                stats.cannotDie = cannotDie;
            }
        }
    }
}
