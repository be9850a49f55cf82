/*
 * A breakable tube with Stats health that swaps visible damage stages as it is hurt. On explosion
 * it is marked broken, hides objects and stops bubbles. The master then spawns creatures at the
 * spawn point and sends their positions and view ids so clients build matching copies. Crack
 * schedules a self-break 30 to 60 seconds later. A player who receives the network state of an
 * already broken tube gets RPCSetBroken.
 */
using UnityEngine;
using System.Collections;
 
public class MonsterTube : Stats
{
    public GameObject[] damageStages;
    public GameObject[] hideOnBreak;
    public Item spawnMe;
    public ParticleSystem bubbles;
    public Transform spawnPoint;
    public int numberOfSpawns = 1;
    public float spawnRadius = 0.1f;
 
    public override void Wakeup()
    {
        sound = GetComponent<SoundController>();
        SetDamageStage(0);
        if (bubbles)
        {
            bubbles.enableEmission = true;
        }
 
    }
 
    public void SetBroken()
    {
        // The last stage is the fully broken visual.
        SetDamageStage(damageStages.Length - 1);
        for (int i = 0; i < hideOnBreak.Length; i++)
        {
            hideOnBreak[i].SetActive(false);
        }
        if (bubbles)
        {
            bubbles.enableEmission = false;
        }
        // Once dead is set, StatsOnSendNetworkState reports the tube as broken.
        dead = true;
        if (gameObject)
        {
            gameObject.layer = LayerMask.NameToLayer("Default");
        }
    }
 
    /// <summary>
    /// Sends the broken state only to the given player, and only once the tube is dead.
    /// </summary>
    public override void StatsOnSendNetworkState(PhotonPlayer otherPlayer)
    {
        if (dead)
        {
            Debug.Log("SET BROKEN!");
            photonView.RPC("RPCSetBroken", otherPlayer, new object[] {  });
        }
    }
 
    [RPC]
    public void RPCSetBroken()
    {
        Debug.Log(name + " RPC SET BROKEN!");
        SetBroken();
    }
 
    public void SetDamageStage(int i)
    {
        // An out-of-range index changes nothing; otherwise exactly that stage is active and all
        // others are hidden.
        if (i < damageStages.Length)
        {
            for (int j = 0; j < damageStages.Length; j++)
            {
                if (j == i)
                {
                    damageStages[j].SetActive(true);
                }
                else
                {
                    damageStages[j].SetActive(false);
                }
            }
        }
    }
 
    public void Crack()
    {
        StartCoroutine(BreakOpen());
    }
 
    IEnumerator BreakOpen()
    {
        sound.Play("damaged");
        // Waits 30 to 60 seconds, then deals more than maxHealth with no attacker, unless the tube
        // has already died.
        yield return new WaitForSeconds(30 + Random.value * 30);
        if (!dead)
        {
            Damage(null, maxHealth + 1, Damageable.DamageType.NONE);
        }
    }
 
    public override void OnDamaged(Transform attacker, float amount)
    {
        base.OnDamaged(attacker, amount);
 
        // Maps lost health to a stage; with 4 stages and health 60 of 100, (1 - 0.6) * 3 = 1.2
        // floors to stage 1, and at 0 health it reaches the last stage.
        int stage = Mathf.FloorToInt((1 - ((1.0f * health) / maxHealth)) * (damageStages.Length - 1));
        SetDamageStage(stage);
    }
 
    public override void OnExplodeFinish()
    {
        StopCoroutine("BreakOpen");
 
        base.OnExplodeFinish();
        SetBroken();
        if (sound)
        {
            sound.Play("break");
        }
 
        if (NetworkManager.isMaster)
        {
            // The arrays are allocated only when connected, because only the RPC uses them.
            int[] viewIDs = null;
            Vector3[] positions = null;
            if (NetworkManager.connected)
            {
                viewIDs = new int[numberOfSpawns];
                positions = new Vector3[numberOfSpawns];
            }
            if (spawnMe)
            {
                for (int i = 0; i < numberOfSpawns; i++)
                {
                    Vector3 spawnPos = spawnPoint.position;
                    // The first creature spawns exactly on the spawn point; later ones are offset
                    // within a unit circle on the ground plane.
                    if (i > 0)
                    {
                        Vector2 circle = Random.insideUnitCircle;
                        spawnPos += new Vector3(circle.x, 0, circle.y);
                    }
                    Quaternion rot = spawnPoint.rotation;
                    GameObject obj = RecycleManager.instance.InstantiateGameObject(spawnMe.gameObject, spawnPos, rot) as GameObject;
                    // Birth is added on the master here and on clients in RPCCreateCreatures.
                    obj.AddComponent<Birth>();
                    if (NetworkManager.connected)
                    {
                        PhotonView photonView = obj.GetComponent<PhotonView>();
                        viewIDs[i] = photonView.viewID;
                        positions[i] = spawnPos;
                    }
                }
            }
            if (NetworkManager.connected && spawnMe)
            {
                // Sent only when there is a spawnMe to create.
                photonView.RPC("RPCCreateCreatures", PhotonTargets.Others, new object[]{positions, viewIDs});
            }
        }
    }
 
    [RPC]
    public void RPCCreateCreatures(Vector3[] positions, int[] viewIDs)
    {
        // Rebuilds each creature with the master's view id and position; the rotation comes from
        // this client's spawnPoint.
        for (int i = 0; i < viewIDs.Length; i++)
        {
            Quaternion rot = spawnPoint.rotation;
            GameObject obj = RecycleManager.instance.InstantiateGameObject(spawnMe.gameObject, positions[i], rot, viewIDs[i]) as GameObject;
            obj.AddComponent<Birth>();
        }
    }
}
