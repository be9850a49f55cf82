// Stand-in for the Countly analytics component: it takes each event the game posts and logs it with Debug.Log
// (no analytics server is contacted). Instance is the live component, set in Awake; its object stays across level
// loads, and a second copy (a later scene's) destroys itself.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Countly : MonoBehaviour
{
	public static Countly Instance { get; private set; }

	public string AppVersion;

	void Awake() {
		if(Instance && Instance != this) { Destroy(gameObject); return; }
		Instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy() {
		if(Instance == this) Instance = null;
	}

	public void PostEvent(CountlyEvent e) {
		StringBuilder line = new StringBuilder();
		line.Append("Countly event '").Append(e.Key).Append("' count ").Append(e.Count).Append(" sum ").Append(e.Sum);
		if(e.Segmentation != null) {
			line.Append(" segmentation {");
			bool first = true;
			foreach(KeyValuePair<string, string> kv in e.Segmentation) {
				if(!first) line.Append(", ");
				line.Append(kv.Key).Append('=').Append(kv.Value);
				first = false;
			}
			line.Append('}');
		}
		if(!string.IsNullOrEmpty(AppVersion)) line.Append(" app version ").Append(AppVersion);
		Debug.Log(line.ToString());
	}
}
