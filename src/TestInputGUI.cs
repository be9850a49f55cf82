/*
 * Draws a test login form with UnityGUI, shown or hidden by CANCEL and LOGIN buttons in the
 * top-left corner. While authenticationProcessed is true the email and password fields are
 * editable; submitting sets it false, after which the fields show as plain labels and LOADING...
 * replaces the button.
 */
using UnityEngine;

public class TestInputGUI : MonoBehaviour
{
	bool loginError;
	bool enterPressed;
	
	private string loginEmail = string.Empty;
	private string loginPassword = string.Empty;
	
	bool loginScreen = true;
	
	bool authenticationProcessed = true;
	
	bool focus;
	
    void OnGUI()
	{
		if (loginScreen)
		{
			LoginScreen();
		}
        else if (GUI.Button(new Rect(0, 0, 128 * XGUI.gscale, 64 * XGUI.gscale), "LOGIN"))
		{
			loginScreen = true;
		}
	}
		
	private void LoginScreen()
	{
		GUI.skin = ObjectManager.instance.skin;
		
		if (GUI.Button(new Rect(0, 0, 128 * XGUI.gscale, 64 * XGUI.gscale), "CANCEL"))
		{
			loginScreen = false;
		}
		
		Rect loginBox = new Rect(100 * XGUI.gscale, 100 * XGUI.gscale, 128 * XGUI.gscale, 32 * XGUI.gscale);
		
		if (loginError)
		{
			GUI.color = Color.red;
            GUI.Label(new Rect(loginBox.x, loginBox.y - 48f * XGUI.gscale, 256 * XGUI.gscale, 32 * XGUI.gscale), "LOGIN FAILED");
		}
		
		// The input box sits just right of the label and is twice as wide; at gscale 1 the label
		// spans x 100 to 228 and the field 228 to 484, each row 48 below the last.
		Rect inputBox = loginBox;
		inputBox.x += loginBox.width;
		inputBox.width = inputBox.width * 2;
		
		GUI.color = Color.black;
        GUI.Label(loginBox, "Email");		
		if (!authenticationProcessed)
		{
            GUI.Label(inputBox, loginEmail);
		}
		else
		{
			GUI.color = Color.white;
			GUI.SetNextControlName("LoginEmail");			
			loginEmail = GUI.TextField(inputBox, loginEmail);
		}
		
		loginBox.y += 48 * XGUI.gscale;
		inputBox.y += 48 * XGUI.gscale;
		
		GUI.color = Color.black;
        GUI.Label(loginBox, "Password");		
		if (!authenticationProcessed)
		{
            GUI.Label(inputBox, "********");
		}
		else
		{
			GUI.color = Color.white;
			loginPassword = GUI.PasswordField(inputBox, loginPassword, '*');
		}
		
		inputBox.y += 48 * XGUI.gscale;
		
		if (!authenticationProcessed)
		{
			GUI.color = Color.black;
            GUI.Label(inputBox, "LOADING...");
		}
		else
		{
			GUI.color = Color.white;
			if (XGUI.Button(inputBox, "LOGIN") || enterPressed)
			{
				authenticationProcessed = false;
				loginError = false;
			}
		}
		
		// One-shot request: clearing focus first moves keyboard focus to the named email field
		// only once.
		if(focus)
		{
			focus = false;
			GUI.FocusControl("LoginEmail");	
		}		
	}
}
