/*
 * Runs startup. It mutes audio, applies a saved or fallback screen resolution, shows the logo
 * intro for three seconds, then loads level 1 asynchronously while the loading UI shows progress.
 * Once loading finishes, volumes are restored and the loader UI hides after its hide time. The
 * menu UI then appears unless a network connection exists or is under way, and the object destroys
 * itself.
 */
using UnityEngine;
using System.Collections;

public class Loader : MonoBehaviour {

	public static Loader instance;

	public GameObject UIContainerPrefab;

	public float minimumShowTime = 2;
	private float startFade;
	private AsyncOperation levelLoading;

	void Awake()
	{
		instance = this;
		// Kept alive across the level load so that Update and the Invoke chain can finish in the
		// new scene.
		DontDestroyOnLoad(this);
		GameGUIManager.SetGlobalMuteModifier(1);
		AudioListener.volume = 0;
		Time.timeScale = 1;
	}
	IEnumerator Start()
	{

		if (Application.isPlaying)
		{
		
			int defaultFullScreen = 1;

			 bool fullScreen = PlayerPrefs.GetInt("fullScreen", defaultFullScreen) > 0;

			
			string res = PlayerPrefs.GetString("resolution", string.Empty);
			bool foundRes = false;
			if (Screen.resolutions.Length > 0)
			{
				Resolution selectedResolution = Screen.resolutions[0];
				// A saved resolution is stored as width, "x", height, "@", refresh rate (for
				// example 1920x1080@60) and must exactly match a mode the screen offers.
				if (res != string.Empty)
				{
					foreach (Resolution r in Screen.resolutions)
					{
						if (r.width + "x" + r.height + "@" + r.refreshRate == res)
						{
							selectedResolution = r;
							foundRes = true;
							break;
						}
						
					}
				}
				// The fallbacks pick the first listed mode of at least 1200x700, then the first of
				// at least 1024x700. If none fits, no resolution is set, but the first listed mode
				// is still recorded as current.
				if(!foundRes)
				{
					for(int i=0;i<Screen.resolutions.Length;i++)
					{
						if(Screen.resolutions[i].width>=1200 && Screen.resolutions[i].height>=700)
						{
							selectedResolution = Screen.resolutions[i];
							foundRes = true;
							break;
						}
					}
				}
				if(!foundRes)
				{
					for(int i=0;i<Screen.resolutions.Length;i++)
					{
						if(Screen.resolutions[i].width>=1024 && Screen.resolutions[i].height>=700)
						{
							selectedResolution = Screen.resolutions[i];
							foundRes = true;
							break;
						}
					}
				}
				
				if (foundRes)
				{
					Screen.SetResolution(selectedResolution.width, selectedResolution.height, fullScreen, selectedResolution.refreshRate);
				}
				GameGUIManager.currentResolution = selectedResolution;
			}

			if (NNManager.instance == null)
			{
				Instantiate(UIContainerPrefab);
			}

            NNManager.instance.SetMode(NNMODE.LOGO_INTRO);

            yield return new WaitForSeconds(3f);

			startFade = Time.realtimeSinceStartup;


			NNLoader.instance.Show();
			NNLoader.instance.DisplayProgress(0.0f);
			
			
			while (!Application.CanStreamedLevelBeLoaded(1))
			{
				yield return null;
			}
			Debug.Log("LEVEL LOADING");
			levelLoading = Application.LoadLevelAsync(1);
			
			
		}
	}
	
	void Update()
	{
		if (NNLoader.instance != null)
		{
			if (levelLoading != null)
			{
				float f = GameGUIManager.globalMuteModifier;
				// At a deltaTime of 0.02 this drops 0.2 per frame, reaching zero in five frames.
				f -= Time.deltaTime * 10;
				if (f < 0)
				{
					f = 0;
				}
				GameGUIManager.SetGlobalMuteModifier(f);

				

				NNLoader.instance.DisplayProgress(levelLoading.progress);
				if (levelLoading.isDone)
				{

					Debug.Log("LEVEL LOADING DONE!");

					levelLoading = null;


					GameGUIManager.instance.SetEffectsVolumeModifier(1);
					GameGUIManager.SetGlobalMuteModifier(1);
					Invoke("PostLoad", 0.5f);
				}
			}
		}
	}

	void PostLoad()
	{
		NNLoader.instance.Hide();
		Invoke("HideThis", NNLoader.instance.hideTime);
	}

	void HideThis()
	{
		Debug.Log("HIDE!");
		
		if (!NetworkManager.connected && !NetworkManager.connecting)
		{
            NNManager.instance.SetMode(NNMODE.NONE);
			if (IntroScene.instance)
			{
				IntroScene.instance.ShowUI(0.1f);
			}
		
		}
		
		Destroy(gameObject);
	}


}
