/// <summary>
/// Takes screenshots on the "Screenshot" input or the Print key and saves them as PNG files in a
/// folder under the user's Pictures directory. Holding Control with the Screenshot input captures
/// at a size scaled up toward 1080 pixels high. Holding Alt also hides the health bars and the GUI
/// for the shot. Update hides these in the frame where it requests the capture and records that in
/// two flags, so the next Update shows them again.
/// </summary>
public class ScreenShots : UnityEngine.MonoBehaviour
{
	private bool hideHealthBars;
	private bool hideGUI;
	private string dirName = "McDROID Screenshots";

	private void Start()
    {

	}

	/// <summary>
	/// Builds the target path, and if creating the folder fails the file goes straight into the
	/// Pictures folder. Slashes and colons in the date and time are replaced because they cannot
	/// appear in a file name, giving names like "Screenshot L3 on &lt;date&gt; at
	/// &lt;time&gt;.png".
	/// </summary>
	private string GetFilePath(string prefix)
	{
        string path = UnityEngine.Application.dataPath;
        path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
        if (!System.IO.Directory.Exists(path + "/" + dirName))
        {
            System.IO.DirectoryInfo dInfo = System.IO.Directory.CreateDirectory(path + "/" + dirName);
            if (dInfo.Exists)
            {
                path = path + "/" + dirName;
            }
        }
        else
        {
            path = path + "/" + dirName;
        }
		string time;
		string date;
		time = System.DateTime.Now.ToLongTimeString();
		date = System.DateTime.Now.ToShortDateString();
		date = date.Replace("/", "-");
		time = time.Replace("/", ".");
		time = time.Replace(":", ".");
		path = path + "/" + prefix + " on " + date + " at " + time + ".png";
		return path;
	}

    private void Update()
    {
		if (this.hideGUI)
		{
			GameGUIManager.instance.hideGUI = false;
			this.hideGUI = false;
		}
		if (this.hideHealthBars)
		{
			GameGUIManager.instance.ShowHealthBars();
			this.hideHealthBars = false;
		}
		bool highRes = false;
		bool buttonDown = XInput.GetButtonDown("Screenshot");
		if (buttonDown)
		{
			// High resolution needs the Screenshot input, so the Print key always takes a
			// normal-size shot.
			if (XInput.GetKey(UnityEngine.KeyCode.LeftControl) || XInput.GetKey(UnityEngine.KeyCode.RightControl))
			{
				highRes = true;
			}
		}
		if (buttonDown || XInput.GetKeyDown(UnityEngine.KeyCode.Print))
		{
			GameGUIManager.instance.PlayGUISound(GameGUIManager.instance.screenshotSound, 1f);
			if (highRes)
			{
				// The scale factor is rounded up. A 720-pixel-high screen gives 1.5, so 2, and a
				// 1440-high image. At 1080 or more the factor is 1.
				float supersize = 1080f / UnityEngine.Screen.height;
				this.hideHealthBars = true;
				GameGUIManager.instance.HideHealthBars();
				if (XInput.GetKey(UnityEngine.KeyCode.LeftAlt) || XInput.GetKey(UnityEngine.KeyCode.RightAlt))
				{
					// The flag is set only if the GUI was visible, so a GUI the player had already
					// hidden stays hidden after the shot.
					if (!GameGUIManager.instance.hideGUI)
					{
						this.hideGUI = true;
						GameGUIManager.instance.hideGUI = true;
					}
					UnityEngine.Application.CaptureScreenshot(GetFilePath("Screenshot HRG L" + UnityEngine.Application.loadedLevel), UnityEngine.Mathf.CeilToInt(supersize));
				}
				else
				{
					UnityEngine.Application.CaptureScreenshot(GetFilePath("Screenshot HR L" + UnityEngine.Application.loadedLevel), UnityEngine.Mathf.CeilToInt(supersize));
				}
			}
			else
			{
				if (XInput.GetKey(UnityEngine.KeyCode.LeftAlt) || XInput.GetKey(UnityEngine.KeyCode.RightAlt))
				{
					this.hideHealthBars = true;
					GameGUIManager.instance.HideHealthBars();
					if (!GameGUIManager.instance.hideGUI)
					{
						this.hideGUI = true;
						GameGUIManager.instance.hideGUI = true;
					}
				}
				UnityEngine.Application.CaptureScreenshot(GetFilePath("Screenshot L" + UnityEngine.Application.loadedLevel));
			}
		}
	}
}
