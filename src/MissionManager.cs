/*
 * Collects every Mission in the scene into one array, mirrors them as entries in NNMissionListing,
 * and applies completion and failure both locally and across the Photon network. Only the master
 * changes mission state directly; it then sends the mission's index in its own array to the other
 * players, and each receiver looks that index up in its own array. Rewarded completion runs a
 * timed coroutine that updates the listing, pays out, and then checks whether every required
 * mission is done, which ends the level as a win. A failed required mission ends it as a loss.
 * NetworkSendMissionState sends one player a full snapshot of which missions are completed and
 * shown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class MissionManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so whichever MissionManager wakes last is the one the rest of the code
    /// reaches.
    /// </summary>
    public static MissionManager instance;

    void Awake()
    {
        instance = this;
        // Cached here because every RPC sent by this class goes through it.
        photonView = GetComponent<PhotonView>();
    }

    void Start()
    {
        ConfigureMissions();
    }

    PhotonView photonView;

    /// <summary>
    /// Stays null until ConfigureMissions runs from Start, which is why the RPC handlers check for
    /// null; a mission's position here is its network id.
    /// </summary>
    Mission[] missions;
    public void ConfigureMissions()
    {
        NNMissionListing.instance.Reset();
        missions = FindObjectsOfType(typeof(Mission)) as Mission[];

        foreach (Mission m in missions)
        {
            // Missions that share a friendlyName get only the first listing entry, but all of them
            // stay in the array and update that same entry.
            if (!NNMissionListing.instance.Contains(m.friendlyName))
            {
                NNMissionListing.instance.Add(m.friendlyName, m.mustComplete, m.gold, m.diamonds);
                if (m.hideOnStart)
                    NNMissionListing.instance.HideMission(m.friendlyName);
            }
        }

        NNMissionListing.instance.Initialize();
    }

    /// <summary>
    /// Runs the same scan without Reset, so entries already in the listing are kept and only new
    /// friendly names are added.
    /// </summary>
    public void ConfigureOneMission()
    {
        missions = FindObjectsOfType(typeof(Mission)) as Mission[];

        foreach (Mission m in missions)
        {
            if (!NNMissionListing.instance.Contains(m.friendlyName))
            {
                NNMissionListing.instance.Add(m.friendlyName, m.mustComplete, m.gold, m.diamonds);
                if (m.hideOnStart)
                    NNMissionListing.instance.HideMission(m.friendlyName);
            }
        }

        NNMissionListing.instance.Initialize();
    }

    public void SetHidden(Mission m)
    {
        NNMissionListing.instance.HideMission(m.friendlyName);
    }

    public void SetVisible(Mission m)
    {
        // Unity's implicit bool is also false for a destroyed Mission, so those are skipped.
        if (m)
        {
            NNMissionListing.instance.ShowMission(m.friendlyName);
            m.Show();
        }
    }

    public void Show()
    {
        if (missions.Length > 0)
        {
            NNMissionListing.instance.Show();
        }
    }

    /// <summary>
    /// Completes without rewards or an achievement and tells the others to do the same; on a
    /// non-master client the call does nothing.
    /// </summary>
    public void SetAlreadyCompleted(Mission m)
    {
        if (NetworkManager.isMaster)
        {
            SetCompleted(m, false);
            if (NetworkManager.connected)
            {
                // Linear search for the network id; a mission missing from the array keeps -1, so
                // it completes locally but no RPC is sent.
                int id = -1;

                for (int i = 0; i < missions.Length; i++)
                {
                    if (missions[i] == m)
                    {
                        id = i;
                        break;
                    }
                }

                if (id >= 0)
                {
                    photonView.RPC("RPCCompleteMission", PhotonTargets.Others, id, false);
                }
            }
        }
    }

    /// <summary>
    /// Rewarded path; the achievement is logged here on the master and again by each receiver in
    /// RPCCompleteMission.
    /// </summary>
    public void SetCompleted(Mission m)
    {
        if (NetworkManager.isMaster)
        {
            SetCompleted(m, true);
            if (!string.IsNullOrEmpty(m.achievementName))
                WebSocial.instance.LogAchievement(m.achievementName, true);

            if (NetworkManager.connected)
            {
                int id = -1;

                for (int i = 0; i < missions.Length; i++)
                {
                    if (missions[i] == m)
                    {
                        id = i;
                        break;
                    }
                }

                if (id >= 0)
                {
                    photonView.RPC("RPCCompleteMission", PhotonTargets.Others, id, true);
                }
            }
        }
    }

    [RPC]
    public void RPCCompleteMission(int id, bool rewards)
    {
        // Drops ids that arrive before Start has filled the array or that fall outside it.
        if (missions == null || id < 0 || id >= missions.Length)
            return;

        Mission m = missions[id];

        SetCompleted(m, rewards);
        if (!string.IsNullOrEmpty(m.achievementName))
            WebSocial.instance.LogAchievement(m.achievementName, true);
    }

    public void SetFailed(Mission m)
    {
        if (NetworkManager.isMaster)
        {
            DoSetFailed(m);
            if (NetworkManager.connected)
            {
                int id = -1;

                for (int i = 0; i < missions.Length; i++)
                {
                    if (missions[i] == m)
                    {
                        id = i;
                        break;
                    }
                }

                if (id >= 0)
                {
                    photonView.RPC("RPCFailMission", PhotonTargets.Others, id);
                }
            }
        }
    }

    [RPC]
    public void RPCFailMission(int id)
    {
        if (missions == null || id < 0 || id >= missions.Length)
            return;

        Mission m = missions[id];

        DoSetFailed(m);
    }

    /// <summary>
    /// The failed and completed guard makes a repeat failure, or a failure after completion, a
    /// no-op; a required mission ending here triggers game over with the PLAYER_DEAD reason.
    /// </summary>
    public void DoSetFailed(Mission m)
    {
        if (!m.failed && !m.completed)
        {
            SetHidden(m);
            m.OnFail();
            if (m.mustComplete)
            {
                Debug.LogError("Required mission " + m.name + " failed, proper logic not here for causing the game to end...");
                Level.instance.TriggerGameOver(global::Level.LossReason.PLAYER_DEAD);
            }
        }
    }

    public void SetCompleted(Mission m, bool giveRewards)
    {
        // A mission that is already completed or failed is ignored, so duplicate calls and RPC
        // echoes change nothing.
        if (!m.completed && !m.failed)
        {
            if (!giveRewards)
            {
                m.Complete();
                NNMissionListing.instance.SetComplete(m.friendlyName, false);
                CheckLevelWon();
            }
            else
            {
                // Marked completed at once, before the coroutine finishes, so a second call is
                // rejected and CheckLevelWon already counts it.
                m.completed = true;
                StartCoroutine(CompleteMissionProcess(m));
            }
        }
    }

    /// <summary>
    /// Timeline from the start call: the listing is marked at 1 s, rewards are paid and Complete
    /// runs at 2 s, and the win check happens at 3 s, only for required missions.
    /// </summary>
    IEnumerator CompleteMissionProcess(Mission m)
    {
        yield return new WaitForSeconds(1f);
        NNMissionListing.instance.SetComplete(m.friendlyName, true);
        yield return new WaitForSeconds(1f);

        // Gold is added only on the master, while diamonds are added on every client that runs
        // this coroutine; both are placed at the local player's position.
        if (NetworkManager.isMaster && m.gold > 0)
        {
            Level.instance.AddGold(m.gold, Player.me.transform.position);
        }

        if (m.diamonds > 0)
        {
            Level.instance.AddResource(m.diamonds, Player.me.transform.position);
        }


        m.Complete();
        yield return new WaitForSeconds(1f);

        if (m.mustComplete)
            CheckLevelWon();
    }

    public void OnLevelWin()
    {
        for (int i = 0; i < missions.Length; i++)
        {
            // Only completed missions are saved, and destroyed entries are skipped.
            if (missions[i] && missions[i].completed)
            {
                missions[i].SetCompletedPersistence();
            }
        }
    }

    /// <summary>
    /// The level is won when no required mission is left incomplete, which also holds when the
    /// array is empty. For example, with 3 required missions and 2 done, won stays false.
    /// </summary>
    void CheckLevelWon()
    {
        bool won = true;

        for (int i = 0; i < missions.Length; i++)
        {
            if (!missions[i].completed && missions[i].mustComplete)
                won = false;
        }

        if (won)
        {
            Level.instance.WinConditionAchieved();
            NNMissionListing.instance.Hide();
        }
        else
        {
            for (int i = 0; i < missions.Length; i++)
            {
                // A completed required MissionSurvive, while other required missions are still
                // open, highlights the rest once.
                if (missions[i].completed && missions[i].mustComplete && missions[i] is MissionSurvive)
                {
                    NNMissionListing.instance.HighlightRemainingMissions();
                    break;
                }
            }
        }
    }

    public void NetworkSendMissionState(PhotonPlayer other)
    {
        // Encodes the state as 0 or 1 flags, one per mission, in the same index order as the
        // array.
        int[] completed = new int[missions.Length];
        int[] shown = new int[missions.Length];

        for (int i = 0; i < missions.Length; i++)
        {
            if (missions[i].completed)
                completed[i] = 1;

            if (missions[i].showing)
                shown[i] = 1;
        }

        photonView.RPC("RPCMissionState", other, completed, shown);
    }

    [RPC]
    public void RPCMissionState(int[] completed, int[] visible)
    {
        // Completion takes priority over visibility, and anything else is hidden, including
        // indexes past the end of a shorter array. For example, completed {0,1} and visible {1,0}
        // across three missions makes mission 0 shown, mission 1 completed without rewards, and
        // mission 2 hidden.
        for (int i = 0; i < missions.Length; i++)
        {
            if (i < completed.Length && completed[i] == 1)
                SetCompleted(missions[i], false);
            else if (i < visible.Length && visible[i] == 1)
                SetVisible(missions[i]);
            else
                SetHidden(missions[i]);
        }
    }

    /// <summary>
    /// Returns the required missions not yet completed and logs each one.
    /// </summary>
    public List<Mission> GetIncompleteMissions()
    {
        List<Mission> incomplete = new List<Mission>();

        for (int i = 0; i < missions.Length; i++)
        {
            if (!missions[i].completed && missions[i].mustComplete)
            {
                Debug.Log("MISSION: " + missions[i].name + " incomplete");
                incomplete.Add(missions[i]);
            }
        }

        return incomplete;
    }

    public class MissionCompleteQueue
    {
        public Mission mission;
        public bool rewards;

        public MissionCompleteQueue(Mission m, bool giveRewards)
        {
            mission = m; rewards = giveRewards;
        }
    }
}
