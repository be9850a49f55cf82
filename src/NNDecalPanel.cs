/*
 * Builds a scrolling column of decal buttons and turns drags, clicks and gamepad moves into a
 * chosen decal, in the same way as the color panel. Each button is keyed by its GameObject name,
 * and every path that changes centered passes that name to NNCustomize.instance.ChooseDecal.
 * SetColor lets the customize screen tint all decal buttons with the current color. gamepadActive
 * makes this panel answer up and down only while it has focus, and pressing left hands focus back
 * to colors.
 */
using UnityEngine;
using System.Collections.Generic;

public class NNDecalPanel : MonoBehaviour 
{
	
	public NNDraggableButton buttonPrefab;
	public UIGrid gridParent;
	public UIDraggablePanel dragPanel;
	public Transform gridCenter;
	public List<Decal> testDecals;

	[System.Serializable]
	public class Decal
	{
		public string name;
		public Texture decal;
		public NNDraggableButton draggableButton;
	}
	
	List<Decal> decals = new List<Decal>();
	
	internal Decal centered = null;
	
	internal bool gamepadActive = false;
	
	public void Start()
	{
		dragPanel.onDragFinished += CheckDrag;
	}
	
	/// <summary>
	/// Uses the same rule as the color panel: the button nearest gridCenter in XY wins, and -1
	/// marks that nothing has been measured yet.
	/// </summary>
	void CheckDrag()
	{
		float dist = -1;
		Decal closest = null;
		for(int i=0; i<decals.Count; i++)
		{
			Vector3 toButton = decals[i].draggableButton.transform.position - gridCenter.transform.position;
			toButton.z = 0;
			float magnitude = toButton.magnitude;
			
			if(dist < 0 || magnitude < dist)
			{
				closest = decals[i];
				dist = magnitude;
			}
		}

		if(closest != null)
		{
			centered = closest;
			closest.draggableButton.GetComponent<CenterGrid>().Center();
			NNCustomize.instance.ChooseDecal(closest.name);
		}
	}

	public void AddDecal(string name, Texture decal)
	{
		Decal newDecal = new Decal();
		newDecal.name = name;
		newDecal.decal = decal;

		GameObject newButton = NGUITools.AddChild(gridParent.gameObject, buttonPrefab.gameObject);
		// Naming the GameObject after the decal lets ChooseDecal and the sortedList searches find
		// it by name.
		newButton.name = name;

		NNDraggableButton buttie = newButton.GetComponent<NNDraggableButton>();
		// The button gets no tint here; it takes a color on the next SetColor call.
		buttie.SetDecal(newDecal.decal);
		buttie.SetName(newDecal.name);
		buttie.SetCallBack(gameObject, "ChooseDecal");
		buttie.checkBoxRoot = gridParent.transform;
		buttie.GetComponent<CenterGrid>().centerTarget = gridCenter;

		newDecal.draggableButton = buttie;

		decals.Add(newDecal);
	}

	public void SetColor(Color color)
	{
		foreach(Decal d in decals)
		{
			d.draggableButton.SetColor(color);
		}
	}

	void ChooseDecal(GameObject go)
	{
		string decalName = go.name;
		centered = GetDecal(decalName);
		
		NNCustomize.instance.ChooseDecal(decalName);
	}

	public Decal GetDecal(string name)
	{
		return decals.Find(a => a.name == name);
	}
	
	public void SetCurrentDecal(string name)
	{
		// The name must belong to an added decal, whose button is then centered.
		centered = GetDecal(name);
		centered.draggableButton.GetComponent<CenterGrid>().Center();
	}

	public void DecalMoveUp()
	{
		if(!gamepadActive)
			return;
		
		for(int i=1; i<gridParent.sortedList.Count; i++)
		{
			if(gridParent.sortedList[i].name == centered.name)
			{
				SetCurrentDecal(gridParent.sortedList[i-1].name);
				NNCustomize.instance.ChooseDecal(centered.name);
				break;
			}
		}

	}
	
	public void DecalMoveDown()
	{
		if(!gamepadActive)
			return;
		
		// Stopping one short of the end leaves the last entry with nothing below it, so moving
		// down from the bottom does nothing.
		for(int i=0; i<gridParent.sortedList.Count-1; i++)
		{
			if(gridParent.sortedList[i].name == centered.name)
			{
				SetCurrentDecal(gridParent.sortedList[i+1].name);
				NNCustomize.instance.ChooseDecal(centered.name);
				break;
			}
		}
	}

	public void DecalMoveLeft()
	{
		if(!gamepadActive)
			return;
		
		NNCustomize.instance.GamepadSelectColor();
	}
	
	public void DecalClick()
	{
		if(XInput.inputType == XInput.InputType.GAMEPAD)
		{
			NNCustomize.instance.GoBack();
		}
	}
	
	public void SetupGamepad()
	{
		// At least one decal must exist, and each call adds the handlers again rather than
		// replacing them.
		centered = decals[0];
		
		for(int i=0; i<decals.Count; i++)
		{
			decals[i].draggableButton.keys.selectOnUp += DecalMoveUp;
			decals[i].draggableButton.keys.selectOnDown += DecalMoveDown;
			decals[i].draggableButton.keys.selectOnLeft += DecalMoveLeft;
			decals[i].draggableButton.keys.selectOnClick += DecalClick;
		}
	}
}
