/*
 * Exposes a static instance that switches root on and off, and starts hidden from Awake.
 */
using UnityEngine;

public class NNDemoStatic : MonoBehaviour 
{
	public static NNDemoStatic instance;
	
	public GameObject root;
	
	//------------------------------------------------
	void Awake () 
	{
		instance = this;
		Hide();
	}

	//------------------------------------------------
	public void Show () 
	{
		root.SetActive(true);
	}

	//------------------------------------------------
	public void Hide () 
	{
		root.SetActive(false);
	}
}
