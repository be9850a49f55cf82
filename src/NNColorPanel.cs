/*
 * Builds a scrolling column of color swatch buttons and turns drags, clicks and gamepad moves into
 * a chosen color. AddColor creates one button per swatch and records it in colors. CheckDrag,
 * ChooseColor and the move handlers each update centered and pass the swatch name to
 * NNCustomize.instance.ChooseColor. Buttons are matched by GameObject name, so a swatch name also
 * serves as its key.
 */
using UnityEngine;
using System.Collections.Generic;

public class NNColorPanel : MonoBehaviour
{
	public NNDraggableButton buttonPrefab;
	public UIGrid gridParent;
	public UIDraggablePanel dragPanel;
	public Transform gridCenter;
	public List<ColorSwatch> testColors;

	[System.Serializable]
	public class ColorSwatch
	{
		public string name;
		public Color color;
		public NNDraggableButton draggableButton;
	}

	/// <summary>
	/// Swatches in the order they were added; SetupGamepad takes index 0 as the starting selection.
	/// </summary>
	internal List<ColorSwatch> colors = new List<ColorSwatch>();

	internal ColorSwatch centered = null;

	internal bool gamepadActive = false;

	public void Start()
	{
		dragPanel.onDragFinished += CheckDrag;
	}

	/// <summary>
	/// Picks the swatch whose button is nearest gridCenter in the XY plane, and dist starts at -1
	/// so the first swatch is always taken. With distances 3, 1.5 and 2, the second wins. With no
	/// swatches nothing changes.
	/// </summary>
	void CheckDrag()
	{
		float dist = -1;
		ColorSwatch closest = null;
		for(int i=0; i<colors.Count; i++)
		{
			Vector3 toButton = colors[i].draggableButton.transform.position - gridCenter.transform.position;
			toButton.z = 0;
			float magnitude = toButton.magnitude;
			
			if(dist < 0 || magnitude < dist)
			{
				closest = colors[i];
				dist = magnitude;
			}
		}

		if(closest != null)
		{
			centered = closest;
			closest.draggableButton.GetComponent<CenterGrid>().Center();
			NNCustomize.instance.ChooseColor(closest.name);
		}
	}

	public void AddColor(string name, Color col)
	{
		ColorSwatch newColor = new ColorSwatch();
		newColor.name = name;
		newColor.color = col;

		GameObject newButton = NGUITools.AddChild(gridParent.gameObject, buttonPrefab.gameObject);
		// ChooseColor and the sortedList searches compare this GameObject name, so it must equal
		// the swatch name.
		newButton.name = name;

		NNDraggableButton buttie = newColor.draggableButton = newButton.GetComponent<NNDraggableButton>();

		buttie.SetColor(newColor.color);
		buttie.SetDecal(null);
		buttie.SetName(newColor.name);
		buttie.SetCallBack(gameObject, "ChooseColor");
		buttie.GetComponent<CenterGrid>().centerTarget = gridCenter;
		buttie.checkBoxRoot = gridParent.transform;

		colors.Add(newColor);
	}

	void ChooseColor(GameObject go)
	{
		string colorName = go.name;
		centered = colors.Find(a => a.name == colorName);
		NNCustomize.instance.ChooseColor(colorName);
	}

	public ColorSwatch GetColor(string name)
	{
		return colors.Find(a => a.name == name);
	}

	public void SetCurrentColor(string name)
	{
		centered = GetColor(name);
		centered.draggableButton.GetComponent<CenterGrid>().Center();
	}

	public void ColorMoveUp()
	{
		if(!gamepadActive)
			return;
		
		// Starting at 1 leaves the top entry with nothing above it. With Red, Blue, Green and Blue
		// centered, this moves to Red; with Red centered it does nothing.
		for(int i=1; i<gridParent.sortedList.Count; i++)
		{
			if(gridParent.sortedList[i].name == centered.name)
			{
				SetCurrentColor(gridParent.sortedList[i-1].name);
				NNCustomize.instance.ChooseColor(centered.name);
				break;
			}
		}
	}
	
	public void ColorMoveDown()
	{
		if(!gamepadActive)
			return;
		
		for(int i=0; i<gridParent.sortedList.Count-1; i++)
		{
			if(gridParent.sortedList[i].name == centered.name)
			{
				SetCurrentColor(gridParent.sortedList[i+1].name);
				NNCustomize.instance.ChooseColor(centered.name);
				break;
			}
		}
	}
	
	public void ColorMoveRight()
	{
		if(!gamepadActive)
			return;
		
		NNCustomize.instance.GamepadSelectDecal();
	}

	public void ColorClick()
	{
		if(XInput.inputType == XInput.InputType.GAMEPAD)
		{
			NNCustomize.instance.GoBack();
		}
	}
	
	public void SetupGamepad()
	{
		Debug.Log ("SETUP");
		
		// At least one swatch must have been added, and each call adds the handlers again rather
		// than replacing them.
		centered = colors[0];
		
		for(int i=0; i<colors.Count; i++)
		{
			colors[i].draggableButton.keys.selectOnUp += ColorMoveUp;
			colors[i].draggableButton.keys.selectOnDown += ColorMoveDown;
			colors[i].draggableButton.keys.selectOnRight += ColorMoveRight;
			colors[i].draggableButton.keys.selectOnClick += ColorClick;
		}
	}
}
