using System.Collections.Generic;

using UnityEngine;

// takes care of showing ui panels at certain times in the game
public abstract class NNPanel : MonoBehaviour {
	
	/// <summary>
	/// NNManager shows this panel only while the current mode is in this list.
	/// </summary>
	public List<NNMODE> showModes;

	public abstract void Hide();

	public abstract void Show();

	public abstract void HideNow();

}
