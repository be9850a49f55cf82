/*
 * In the editor, copies the assigned scene object's name into sceneName. On state entry, pauses
 * the machine and loads that level.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LoadSceneEvent : StateMachineEvent {

	public string sceneName;
	public Object scene;
	
	void Start() {
		if (!Application.isPlaying) {
			if (scene) {
				sceneName = scene.name;
			}
		}
	}
	
	public void OnStateEnter() {
		manager.paused = true;
		CampaignMap.instance.LoadLevel(CampaignMap.instance.FindLevel(sceneName));
	}
}
