/*
 * Keeps an open or closed state and, when it changes, switches linked scene objects, messages
 * listeners and reports the gate to the GateManager singleton. Start registers with the manager
 * even outside play mode, then, in play mode only, applies the starting state to the activate and
 * deactivate lists and shows missions if already open. Open and Close update the flag, broadcast a
 * notice through this object's hierarchy, inform the manager, toggle objects and send each
 * listener its message. A gate still closed is forced open when recycled or destroyed, except
 * during application shutdown.
 */
using UnityEngine;

/// <summary>
/// Lets Start run in the editor so the gate registers with the manager there; the isPlaying check
/// keeps scene objects untouched outside play mode.
/// </summary>
[ExecuteInEditMode]
public class Gate : MonoBehaviour {
    public string layerName;
    public bool open;

    [System.Serializable]
    public class Listener {
        public GameObject listener;
        public string message;
    }
    public Listener[] listenersOnOpen;
    public Listener[] listenersOnClose;

    /// <summary>
    /// Objects in activate are enabled while the gate is open and disabled while closed; deactivate
    /// holds objects switched the opposite way when opening.
    /// </summary>
    public GameObject[] activate;
    public GameObject[] deactivate;

    public Mission[] showMissionOnOpen;

    /// <summary>
    /// Set on application quit so that OnDestroy during shutdown does not open the gate and fire
    /// its side effects.
    /// </summary>
    private bool quitting;

    void Awake() {
    }

    void Start() {
        if (GateManager.instance) {
            GateManager.instance.RegisterGate(this);
        }

        if (!Application.isPlaying) return;
        if (!open) {
            foreach (var a in activate) {
                if (a) a.SetActive(false);
            }
            foreach (var a in deactivate) {
                if (a) a.SetActive(true);
            }
        } else {
            foreach (var a in activate) {
                if (a) a.SetActive(true);
            }
            foreach (var a in deactivate) {
                if (a) a.SetActive(false);
            }
            foreach (var a in showMissionOnOpen) {
                if (a) MissionManager.instance.SetVisible(a);
            }
        }
    }
    public void Open() {
        Debug.Log("OPENING THIS " + name);
        if (!Application.isPlaying) return;
        open = true;
        // Reaches this object and all its children; DontRequireReceiver avoids an error when none
        // of them handle the message.
        BroadcastMessage("OnOpenGate", SendMessageOptions.DontRequireReceiver);

        if (GateManager.instance) {
            GateManager.instance.OpenGate(this);
        }

        foreach (var a in activate) {
            if (a) a.SetActive(true);
        }
        foreach (var a in deactivate) {
            if (a) a.SetActive(false);
        }
        foreach (var a in deactivate) {
            if (a) a.SetActive(false);
        }

        foreach (var a in listenersOnOpen) {
            if (a.listener) a.listener.SendMessage(a.message, this, SendMessageOptions.DontRequireReceiver);
        }

        foreach (var a in showMissionOnOpen) {
            if (a) MissionManager.instance.SetVisible(a);
        }

    }

    public void Close() {
        open = false;
        BroadcastMessage("OnCloseGate", SendMessageOptions.DontRequireReceiver);

        if (GateManager.instance) {
            GateManager.instance.CloseGate(this);
        }

        foreach (var a in activate) {
            if (a) a.SetActive(false);
        }
        foreach (var a in listenersOnClose) {
            if (a.listener) a.listener.SendMessage(a.message, this, SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Opens a closed gate when recycled; an already open gate is left as is.
    /// </summary>
    public void OnRecycling() {
        if (!open) Open();
    }

    void OnApplicationQuit() {
        quitting = true;
    }

    void OnDestroy() {
        if (!quitting && !open) Open();
    }
}
