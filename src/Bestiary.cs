/*
 * Runs the creature gallery scene, where a camera orbits one cage at a time and the zoo panel
 * shows the selected creature's localized name and description, or a placeholder for undiscovered
 * species. Awake marks each cage as discovered or not using LevelManager's new-species check.
 * Start wires the settings, back and zoo panel buttons after a one-frame wait. Update steps
 * through the cages from gamepad or horizontal-axis input. Update, Left and Right share the pos
 * index. MoveToTarget needs the camera that Start fetches, so it cannot run before then.
 */
using UnityEngine;
using System.Collections;

public class Bestiary : MonoBehaviour {

	public static Bestiary instance;

	BestiaryCage selected;
	public BestiaryCage[] cages;
	
	MouseOrbitAndZoomCamera cam;

	DepthOfFieldScatter dofScatter;
	
	int pos;
	
	bool pressedAxis;
	
	void Awake()
	{
		instance = this;
		// Awake requires at least one cage, because cages[0] is the initial selection.
		selected = cages[0];
		
		pos = 0;
		
		for(int i=0;i<cages.Length;i++)
		{
			// Undiscovered cages hide their activated object and show the optional deActivated
			// one.
			if(LevelManager.instance.IsNewSpecies(cages[i].monster.friendlyName))
			{
				cages[i].discovered = false;
				cages[i].activated.SetActive(false);
                if (cages[i].deActivated)
				    cages[i].deActivated.SetActive(true);
			}
			else
			{
                if (cages[i].deActivated)
				    cages[i].deActivated.SetActive(false);
				cages[i].discovered = true;
			}
		}
	}
	
	IEnumerator Start () {
		GameGUIManager.instance.hideGUI = true;
		GameGUIManager.instance.Highlight(null);
		

		CampaignMap.instance.enabled = false;
		
		// The one-frame wait lets other objects finish their first-frame setup before the camera
		// instance and its components are read.
		yield return null;
		
		cam = MouseOrbitAndZoomCamera.instance;
		dofScatter = Camera.main.GetComponent<DepthOfFieldScatter>();
		
		MoveToTarget(0);
		
		// Each shared button is cleared before subscribing, so a press reaches only this scene's
		// handlers.
		NNSettingsButton.instance.ClearCallbacks();
		NNSettingsButton.instance.settingsAction += ShowMenu;
		
		NNBack.instance.ClearCallbacks();
		NNBack.instance.backAction += GoBack;
		NNBack.instance.Show();
		
		NNZoo.instance.ClearCallbacks();
		NNZoo.instance.closeAction += GoBack;
		NNZoo.instance.nextAction += Right;
		NNZoo.instance.previousAction += Left;		
		NNZoo.instance.Show();

		Level.instance.IntroStarted();
	}
	
	public void MoveToTarget(int i)
	{
		selected = cages[i];

		cam.target = cages[i].transform;
		cam.distance = cages[i].distance;
		
		// LerpFrom gets the camera's current pose, so the view moves from where it is instead of
		// cutting to the new cage.
		cam.LerpFrom(cam.transform.position,cam.transform.rotation,0.5f);
		
		if(dofScatter)
			dofScatter.focalTransform = cages[i].transform;
			
		if(!selected.discovered)
			NNZoo.instance.SetDescription("UNKNOWN SPECIES",string.Empty);
		else
			NNZoo.instance.SetDescription(Localization.instance.Get("cage") + " " + (i+1) + " - " + Localization.instance.Get(selected.creatureName),Localization.instance.Get("D"+selected.creatureName));
	}
	
	void Update()
	{
		if(XInput.GetButtonDown("Menu Close"))
		{
			GameGUIManager.instance.ClickSound();
			LevelManager.instance.LoadIntro();
		}
			
		if(cam)
		{
			if(XInput.inputType == XInput.InputType.GAMEPAD)
			{
				// Gamepad stepping stops at either end of the cage list, while Left and Right wrap
				// around.
				if(XInput.menuRight)
				{
					if(pos < cages.Length-1)
					{
						pos++;
						MoveToTarget(pos);
					}
				}
				else if(XInput.menuLeft)
				{
					if(pos > 0)
					{
						pos--;
						MoveToTarget(pos);
						pressedAxis = true;
					}
				}
			}
			else
			{
				float h = XInput.GetAxis("Horizontal");
				
				// On the horizontal axis, pressedAxis stays set until the axis returns to zero. A
				// new step is still allowed once the camera lerp ends, so holding the input
				// repeats at the lerp's pace.
				if(Mathf.Approximately(h,0))
					pressedAxis = false;
					
				if(!pressedAxis || !cam.lerping)
				{
					if(h > 0)
					{
						if(pos < cages.Length-1)
						{
							pos++;
							MoveToTarget(pos);
							pressedAxis = true;
						}
					}
					if(h < 0)
					{
						if(pos > 0)
						{
							pos--;
							MoveToTarget(pos);
							pressedAxis = true;
						}
					}
				}
			}
		}
	}

    bool showMenu;

    public void ShowMenu()
    {
        NNZoo.instance.Hide();
        showMenu = true;
    }

    public void HideMenu()
    {
        NNZoo.instance.Show();
        showMenu = false;
    }
    public void GoBack()
    {
        NNZoo.instance.Hide();
        LevelManager.instance.LoadIntro();
    }

    public void Right()
    {
        pos++;

        if (pos >= cages.Length)
            pos = 0;

        MoveToTarget(pos);
    }

    public void Left()
    {
        pos--;

        // pos is -1 here, so adding the length wraps it to the last cage; with 5 cages it becomes
        // 4.
        if (pos < 0)
            pos = cages.Length + pos;

        MoveToTarget(pos);
    }
    void OnGUI()
    {
        // While the settings menu is open the zoo panel is hidden, and DrawMenu receives HideMenu
        // to restore it.
        if (showMenu)
        {
            GUI.skin = ObjectManager.instance.skin;
            GameGUIManager.instance.DrawMenu(HideMenu);
        }
    }
}
