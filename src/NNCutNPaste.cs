/*
 * Adds Ctrl+C, Ctrl+V and Ctrl+X to a focused UIInput, using Unity's TextEditor to reach the
 * system clipboard.
 */
using UnityEngine;

/// <summary>
/// Enables Copy and Paste on a UIInput
/// </summary>
public class NNCutNPaste : MonoBehaviour
{
	UIInput input;

	//------------------------------------------------
	void Start () 
	{
		input = GetComponent<UIInput>();
	}

	//------------------------------------------------
	void LateUpdate () 
	{
		// Keys are read only while the input is selected; if several letters go down in one frame,
		// C takes priority over V and X.
		if(input.selected)
		{
			if( Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) )
			{
				if( Input.GetKeyDown(KeyCode.C) )
				{
					SetToClipboard(input.text);
				}
				else if( Input.GetKeyDown(KeyCode.V) )
				{
					// Paste replaces the whole text rather than inserting at the cursor.
					input.text = GetFromClipboard();
				}
				else if( Input.GetKeyDown(KeyCode.X) )
				{
					SetToClipboard(input.text);
					input.text = string.Empty;
				}
			}
		}
	}
	
	//------------------------------------------------
	public void SetToClipboard(string text)
	{
		TextEditor te = new TextEditor();
		te.content = new GUIContent(text);
		// Copy works on the selection, so the text is selected first.
		te.SelectAll();
		te.Copy();
	}

	//------------------------------------------------
	public string GetFromClipboard()
	{
		TextEditor te	= new TextEditor();
		te.Paste();
		return	te.content.text;
	}
}
