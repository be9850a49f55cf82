using UnityEngine;

/// <summary>
/// Only the slider's screen rect is kept; Awake turns off GUI layout so OnGUI skips the layout
/// pass.
/// </summary>
public class DebugTimeScaleSlider : MonoBehaviour 
{
	public Rect sliderRect = new Rect(0, 100, 100, 20);

	// Use this for initialization
	void Awake ()
	{
		useGUILayout = false;
	}
}
