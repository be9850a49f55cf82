/*
 * Draws a centered message panel with an optional picture and a close button, and, while the panel
 * is hidden, a reminder strip whose info button reopens the last message. Callers set content
 * through ShowMessage, which opens the panel only when the message is non-empty. CloseMessage
 * hides the panel and restores the game GUI, and ClearMessage wipes all content. The singleton is
 * found in the scene on first access. Every layout rect is a design-space value multiplied by
 * XGUI.gscale each frame.
 */
using UnityEngine;

public class MessageManager : MonoBehaviour {
	static MessageManager _instance;
	
	/// <summary>
	/// Looks up the scene instance on first access and caches it; returns null if none exists.
	/// </summary>
	public static MessageManager instance{
		get {
			if (_instance == null){
				_instance = FindObjectOfType(typeof(MessageManager)) as MessageManager;
			}
			
			return _instance;
		}
	}

	internal bool showMessage = false;
	bool showNextButton = false;
	string currentMessage = string.Empty;
	string currentReminder = string.Empty;
	Texture2D currentPic;
	public Rect closeRect;
	public Texture2D closeButton;
	public Texture2D closeButtonNonBlocking;
	public Rect messageBGRect;
	public Rect messageRect;
	public Rect pictureRect;
	
	public Rect messageBGRectNonBlocking;
	public Rect messageRectNonBlocking;
	public Rect closeRectNonBlocking;
	public Rect pictureRectNonBlocking;
	public Texture2D messageBG;
	public Texture2D messageBGNonBlocking;
	public Texture2D reminderBG;
	public Rect remindMsgRect;
	public Texture2D infoButton;

	public void ShowMessage(string message, string reminder, Texture2D picture){
		ShowMessage (message, reminder, picture, false);
	}
	
	/// <summary>
	/// Message, reminder and picture are stored even when the message is empty, so a reminder can
	/// appear in the strip without opening the panel.
	/// </summary>
	public void ShowMessage(string message, string reminder, Texture2D picture, bool nextButton){
		currentMessage = message;
		currentReminder = reminder;
		currentPic = picture;
		if (message != string.Empty){
			showNextButton = nextButton;
			ShowMessage ();
		}
	}
	
	public void ShowMessage(){
		showMessage = true;
	}
	
	public void CloseMessage(){
		// Closing restores GameGUIManager's hideGUI flag so the regular game GUI reappears.
		GameGUIManager.instance.hideGUI = false;
		showMessage = false;
	}
	
	public void ClearMessage(){
		currentMessage = string.Empty;
		currentReminder = string.Empty;
		currentPic = null;
		if (showMessage){
			CloseMessage();
		}
	}
	
	public void OnGUI(){
		if (showMessage){
			GUI.skin = ObjectManager.instance.skin;
			
			float gscale = XGUI.gscale;
			GUI.depth = -1;
			// The background is centered horizontally: the x offset is added to screen centre
			// minus half the scaled width. For example, width 400, gscale 1 and x 0 on a 1280-wide
			// screen give a left edge of 640 - 200 = 440.
			Rect bgRect = new Rect(Screen.width / 2 + messageBGRectNonBlocking.x * gscale - messageBGRectNonBlocking.width * gscale / 2, 
			                       messageBGRectNonBlocking.y * gscale,
			                       messageBGRectNonBlocking.width * gscale,
			                       messageBGRectNonBlocking.height * gscale
			                       );
			GUI.color = Color.white;
			GUI.DrawTexture(bgRect, messageBGNonBlocking);
			
			// Text and picture rects are scaled offsets from the background's top-left corner.
			Rect mRect = new Rect(bgRect.x + messageRectNonBlocking.x * gscale, 
			                      bgRect.y + messageRectNonBlocking.y * gscale,
			                      messageRectNonBlocking.width * gscale,
			                      messageRectNonBlocking.height * gscale
			                      );
			GUI.color = Color.white;
			GUI.Label (mRect, currentMessage, GUI.skin.GetStyle("medium multiline message"));
			
			if (currentPic){
				Rect imgRect = new Rect(bgRect.x + pictureRectNonBlocking.x * gscale, 
				                        bgRect.y + pictureRectNonBlocking.y * gscale,
				                        pictureRectNonBlocking.width * gscale,
				                        pictureRectNonBlocking.height * gscale
				                      	);
				GUI.color = Color.white;
				GUI.DrawTexture(imgRect, currentPic);
			}
			
			// The next-button flag picks which close-button texture and rect are used; both
			// buttons just close the panel.
			if (showNextButton){
				Rect cRect = new Rect(bgRect.x + closeRectNonBlocking.x * XGUI.gscale, 
				                      bgRect.y + closeRectNonBlocking.y * XGUI.gscale,
				                      closeRectNonBlocking.width * XGUI.gscale,
				                      closeRectNonBlocking.height * XGUI.gscale);
				if (XGUI.Button(cRect, closeButtonNonBlocking, GUI.skin.GetStyle("fuzzy button"))){
					CloseMessage();
				}
			} else {
				Rect cRect = new Rect(bgRect.x + closeRect.x * XGUI.gscale, 
				                      bgRect.y + closeRect.y * XGUI.gscale,
				                      closeRect.width * XGUI.gscale,
				                      closeRect.height * XGUI.gscale);
				if (XGUI.Button(cRect, closeButton, GUI.skin.GetStyle("fuzzy button"))){
					CloseMessage();
				}
			}
		}
		
		// The reminder strip is drawn only when the panel is closed and a reminder exists; its
		// left edge sits at screen centre at a fixed height.
		if (showMessage == false && !string.IsNullOrEmpty(currentReminder)){
			GUI.skin = ObjectManager.instance.skin;
			
			float gscale = XGUI.gscale;
			GUI.depth = -1;
			Rect bgRect = new Rect(Screen.width / 2,
			                       34 * gscale,
			                       400 * gscale, 
			                       40 * gscale);
			GUI.color = Color.white;
			GUI.DrawTexture(bgRect, reminderBG);
			
			bgRect = new Rect(bgRect.x + remindMsgRect.x * gscale, 
			                  bgRect.y + remindMsgRect.y * gscale,
			                  remindMsgRect.width * gscale,
			                  remindMsgRect.height * gscale
			                  );
			GUI.color = Color.black;
			GUI.Label (bgRect, currentReminder, GUI.skin.GetStyle("medium label"));
			
			GUI.color = Color.white;
			
			// The info button appears only when a message is stored, so the player can reopen it.
			if (currentMessage != string.Empty){
				bgRect = new Rect(Screen.width / 2 + 370 * gscale, 
				                  44 * gscale,
				                  24 * gscale, 
				                  24 * gscale);
				if (XGUI.Button(bgRect, infoButton, GUI.skin.GetStyle("fuzzy button"))){
					ShowMessage();
				}
			}
		}	
	}
	
}
