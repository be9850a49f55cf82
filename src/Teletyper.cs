/*
 * Reveals introText one character at a time with a blinking underscore cursor, drawing through
 * UnityGUI unless a label is assigned, which then receives the text instead.
 */
using UnityEngine;

public class Teletyper : MonoBehaviour
{
    [Comment("If you plug a NGUI in there, the UnityGUI shit turns off (pfu)")]
    public UILabel label;
    
	public float letterTime = .05f;
	public float blinkSpeed = .5f;
	[Multiline]
	public string introText = string.Empty;
	private string introTextDisplayed = string.Empty;

	public bool black;
    private float letterCounter;
    private float blinkCounter;
    private int introCharPointer;	
	bool blink;

	void Update()
	{		
		float deltaTime = Time.deltaTime;
		
		// With workWhenPaused, real time between frames is used so typing continues while game
		// time is paused or scaled.
		if (workWhenPaused)
		{
			if (lastRealTime < 0)
			{
				lastRealTime = Time.realtimeSinceStartup;
			}
			deltaTime = Time.realtimeSinceStartup - lastRealTime;
			lastRealTime = Time.realtimeSinceStartup;
		}
		
		if (introCharPointer < introText.Length)
		{
			letterCounter -= deltaTime;
			if (letterCounter <= 0)
			{
				// Resetting rather than adding caps the rate at one character per frame: with 0.1
				// s frames and letterTime 0.05, ten letters appear per second, not twenty.
				letterCounter = letterTime;
				introTextDisplayed += introText[introCharPointer++];
			}
		}		

		blinkCounter -= deltaTime;
		if (blinkCounter <= 0)
		{
			blinkCounter = blinkSpeed;
			blink = !blink;
		}
		
		if (label)
		{
			label.text = introTextDisplayed;
		}
	}
	
	void OnGUI()
	{	
		if (label)
		{
			return;
		}
		
		if (GameGUIManager.instance.hideGUI)
			return;
		
		GUI.color = Color.white;
		GUI.skin = ObjectManager.instance.skin;

		float margin = 20*XGUI.gscale;
		
		Rect screen = new Rect(margin, margin, Screen.width - margin * 2, Screen.height - margin * 2);
		
		string toDisplay = introTextDisplayed;
		if (blink)
		{
			toDisplay += "_";
		}
		
		GUI.Label(screen, toDisplay, GUI.skin.GetStyle("intro teletyper text"));
	}
	
	private float lastRealTime = -1f;
    public bool workWhenPaused;
	
	public void TypeMessage(string str)
	{
		introTextDisplayed = string.Empty;
		introText = str;
		introCharPointer = 0;
		// Zero makes the first character appear on the next Update.
		letterCounter = 0;
	}	
}
