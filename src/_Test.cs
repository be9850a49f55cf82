/*
 * Debug on-screen menu for spawning prefabs around this object, clearing them, stepping the
 * quality level and toggling every Animation component. Spawned clones are tracked in monsters so
 * that CLEAR can destroy them.
 */
using UnityEngine;
using System.Collections.Generic;

public class _Test : MonoBehaviour {

	int quality;
	public float spawnRadius = 5;
	public List<GameObject> prefabs = new List<GameObject>();
	List<GameObject> monsters = new List<GameObject>();

	// Use this for initialization
	void Start () {
		// OnGUI uses no GUILayout, so Unity's layout pass is turned off.
		useGUILayout = false;
	}

	bool menu;
	bool animationToggle = false;
	bool twenty = false;
	void OnGUI () {
		if(GUI.Button(new Rect(0,Screen.height-40,200,40),"menu "+monsters.Count)){
			menu = !menu;
		}
		if(menu){
			// Buttons are doubled in size on screens wider than 700 pixels, through ScaleRect.
			float scale = Screen.width > 700 ? 2 : 1;
			GUI.Label( new Rect(Screen.width-100,Screen.height-40,100,40), "quality "+QualitySettings.GetQualityLevel()+" LOD BIAS "+QualitySettings.lodBias );
			if(GUI.Button(ScaleRect(new Rect(100,0,60,20),scale),"Q-")){
				quality--;
				QualitySettings.SetQualityLevel(quality);
			}
			if(GUI.Button(ScaleRect(new Rect(100,25,60,20),scale),"Q+")){
				quality++;
				QualitySettings.SetQualityLevel(quality);
			}
			
			for(int i = 0 ; i < prefabs.Count ; i++){
				GameObject go = prefabs[i];
				if(GUI.Button(ScaleRect(new Rect(170,i*20,60,20),scale),go.name)){
					for(int t = 0 ; t < ( twenty ? 20 : 1) ; t++){
						// Each offset axis lies between −0.5 and 0.5 times spawnRadius, so clones
						// fall inside the square drawn by OnDrawGizmos; twenty mode spawns 20
						// clones per click.
						GameObject clone = Instantiate(go, transform.position + spawnRadius*new Vector3(0.5f-Random.value,0,0.5f-Random.value), Quaternion.identity) as GameObject;
						monsters.Add(clone);
					}
				}
			}
			if(GUI.Button(ScaleRect(new Rect(230,0,60,20),scale),"CLEAR")){
				foreach(GameObject go in monsters){
					Destroy(go);
				}
				monsters.Clear();
			}
			if(GUI.Button(ScaleRect(new Rect(300,0,100,20),scale),"toggle animations")){
				animationToggle = !animationToggle;
				// Only Animation components present at click time are switched, all to the new
				// toggle state; the first click enables them.
				Animation[] animations = FindObjectsOfType(typeof(Animation)) as Animation[];
				foreach(Animation anim in animations){
					anim.enabled = animationToggle;
				}
			}
			if(GUI.Button(ScaleRect(new Rect(400,0,100,20),scale),twenty ? "one" : "twenty")){
				twenty = !twenty;
			}
			
		}
	}
	Rect ScaleRect(Rect rect,float scale){
		return new Rect(rect.x*scale,rect.y*scale,rect.width*scale,rect.height*scale);
	}
	
	void OnDrawGizmos(){
		Gizmos.DrawCube( transform.position, new Vector3( spawnRadius,0.1f,spawnRadius ) );
	}
}
