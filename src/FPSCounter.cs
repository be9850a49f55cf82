/*
 * Measures frames per second over periods of at least updateInterval seconds of real time. It
 * draws the truncated value in the top-left corner with a one-pixel black shadow, but only while
 * GameGUIManager's fpsCounter flag is set.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour 
{	
	double lastInterval;
	int frames = 0;
	float fps;
	
	void Start () 
	{
		lastInterval = Time.realtimeSinceStartup;
		frames = 0;
		useGUILayout = false;
		gui = GameGUIManager.instance;
	}

	GameGUIManager gui;
	void OnGUI(){
		if(gui && gui.fpsCounter){
			int rfps = (int)fps;
			
			// The black label is drawn first at (1,1) and the white one over it at (0,0), which
			// gives the shadow.
			GUI.color = Color.black;
			GUI.Label(new Rect(1, 1, 30, 20), string.Empty+rfps);
			
			GUI.color = Color.white;
			GUI.Label(new Rect(0, 0, 30, 20), string.Empty+rfps);
		}
	}
	
	public float updateInterval = 0.5f;
	
	void Update ()
	{
		++frames;
		float timeNow = Time.realtimeSinceStartup;
		if (timeNow > lastInterval + updateInterval)
		{
			// Frames are divided by the actual elapsed time, not by updateInterval; for example,
			// 30 frames over 0.52 s gives about 57.7, shown as 57.
			fps = (float)(frames / (timeNow - lastInterval));
			frames = 0;
			lastInterval = timeNow;
		}
	}
}
