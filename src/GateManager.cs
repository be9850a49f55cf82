/*
 * Tracks gates keyed by NavMesh layer name, along with registered NavMeshAgents. A gate is opened
 * or closed by setting or clearing its layer bit in each agent's walkableMask. A close is deferred
 * while any agent's position samples onto that layer; deferred layers are queued and retried one
 * per frame in Update. New agents receive the current open state of every registered gate, and a
 * registration under an existing layer name replaces the earlier entry.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class GateManager : MonoBehaviour {
	
	public static GateManager _instance;
	public static GateManager instance { get { if(!_instance) _instance = FindObjectOfType(typeof(GateManager)) as GateManager; return _instance;}}
	
	[System.Serializable]
	public class GateRef {
		public string layerName;
		public Gate g;
		public bool open;
	}

	// Use this for initialization
	void Awake () {
		// The singleton is assigned only in play mode.
		if (Application.isPlaying)
			_instance = this;
	}

	List<string> queueClosed = new List<string> ();
	IDictionary<string, GateRef> gates = new Dictionary<string, GateRef> ();
	List<NavMeshAgent> agents = new List<NavMeshAgent>();
	
	public Gate[] GetAllGates()
	{
		Gate[] gateArr = new Gate[gates.Values.Count];
		int gateArrCount = 0;
		foreach (GateRef gref in gates.Values)
		{
			gateArr[gateArrCount++] = gref.g;
		}
		return gateArr;
	}

	public void OpenGate(Gate g) {
		OpenGate (g.layerName);
	}

	public void OpenGate(string layerName) {
		// Stored state changes only for a registered layer, but agents' walkability is toggled
		// either way.
		if (gates.ContainsKey (layerName))
			gates [layerName].open = true;

		int layer = NavMesh.GetNavMeshLayerFromName (layerName);
		// Opening a gate cancels any pending queued close for that layer.
		queueClosed.Remove (layerName);
		ToggleWalkable (true, layer);
	}

	public void CloseGate(Gate g) {
		CloseGate (g.layerName);
	}

	public void CloseGate(string layerName) {
		if (gates.ContainsKey (layerName))
			gates [layerName].open = false;
		int layer = NavMesh.GetNavMeshLayerFromName (layerName);
		if (CanCloseGate(layer)) {
			ToggleWalkable (false, layer);
		} else {
			queueClosed.Add(layerName);
		}
	
	}

	public void ToggleWalkable(bool open, int layer){
		// Remove drops at most one null entry; the per-agent overload also skips missing agents.
		agents.Remove(null);
		Debug.Log ("toggling walkable, agents: " + (agents != null ? agents.Count : 0) + " enemies: " + (Level.instance ? Level.instance.GetEnemyCount() : 0) + " all ai: " + (AI.allAI != null ? AI.allAI.Count : 0));
		foreach (NavMeshAgent agent in agents) {
			ToggleWalkable(agent, open, layer);
		}
	
	}

	public void ToggleWalkable(NavMeshAgent agent, bool open, int layer)
	{
		// Disabled agents and agents on inactive objects keep their mask unchanged.
		if (agent && agent.enabled && agent.gameObject.activeInHierarchy) {
			if (open) {
				// For layer 3, opening ORs in 8 and closing ANDs with ~8; only that area bit
				// changes.
				agent.walkableMask = agent.walkableMask | 1 << layer;
				Controllable c = agent.GetComponent<Controllable>();
				if(c != null) {
					c.ResetExclude();
				}
			} else {
				agent.walkableMask = agent.walkableMask & ~(1 << layer);
				Controllable c = agent.GetComponent<Controllable>();
				if(c != null) {
					c.ResetExclude();
				}
			}
		}
	}

	/// <summary>
	/// Retries one queued layer per frame; if it is still blocked, CloseGate queues it again at the
	/// end.
	/// </summary>
	public void Update() {
		if (queueClosed.Count > 0) {
			string layerName = queueClosed[0];
			//remove it before closing in case we need to re-queue
			queueClosed.Remove(layerName);
			CloseGate(layerName);
		}
	}

	/// <summary>
	/// Samples each agent's path at distance 0 across all areas; if the sampled area includes layer
	/// l, that agent is still on the layer and the close is refused.
	/// </summary>
	public bool CanCloseGate(int l) {
		NavMeshHit info = new NavMeshHit ();
		foreach (NavMeshAgent agent in agents) {
			if (agent) {
				agent.SamplePathPosition (-1, 0f, out info);
				if((info.mask & (1 << l)) != 0)
					return false;
			}
		}
		return true;
	}

	public void RegisterAgent(NavMeshAgent agent) {
		agents.Add (agent);
		foreach (GateRef g in gates.Values) {
			ToggleWalkable(agent, g.open, NavMesh.GetNavMeshLayerFromName (g.layerName));
		}
	}

	public void RemoveAgent(NavMeshAgent agent) {
		agents.Remove (agent);
	}

	/// <summary>
	/// Only records the gate's state; agents already registered are not updated here.
	/// </summary>
	public void RegisterGate(Gate gate) {
		Debug.Log ("gate registered: " + gate.name);
		GateRef gref = new GateRef ();
		gref.g = gate;
		gref.layerName = gate.layerName;
		gref.open = gate.open;
		gates[gref.layerName] = gref;
	}

}
