/*
 * Watches frame rate and network load at runtime and adjusts graphics quality, camera effects and
 * the Photon serialize send rate to match. Start preallocates memory and restores the automatic
 * quality choices saved in PlayerPrefs, then CheckAutoQuality turns camera effects on or off. Each
 * frame, Update averages FPS over a few seconds and passes it to SwitchQuality, which lowers or
 * raises the quality level after a sustained low or high rate and saves the result. On the master
 * client, Update also rates network quality once a second and picks a send rate from that rating
 * and the AI count. OnGUI shows a warning while ping is high.
 */
using UnityEngine;

public class PerformanceManager : MonoBehaviour {
	static PerformanceManager _instance = null;
	public static PerformanceManager instance {
		get {
			// Unity's overloaded bool test treats a destroyed object as false, so a destroyed
			// instance is looked up again; the getter returns null if no PerformanceManager
			// exists.
			if (!_instance) {
				_instance = FindObjectOfType(typeof(PerformanceManager)) as PerformanceManager;
			}
			return _instance;
		}
	}

	public float teslaPlayerLinkCheckTime = 1f;

	double lastInterval = 0;
	int frames = 0;
	float updateFPSInterval = 4; // How often should the number update?
	internal float fps = 0;
	internal int ping;
	float lastDown;
	bool networkQualityLow;
	float lastLow;
	long networkProfileTotalBytesOut = 0;
	long networkProfileTotalBytesSecondOut = 0;
	long networkProfileTotalBytes10SecondOut = 0;
	internal float networkKBsOut = 0;
	internal float networkKBs10sOut = 0;
	long networkProfileTotalBytesIn = 0;
	long networkProfileTotalBytesSecondIn = 0;
	long networkProfileTotalBytes10SecondIn = 0;
	internal float networkKBsIn = 0;
	internal float networkKBs10sIn = 0;

	public int[] soundPriorityCullLevels = new int[] {60, 40, 20};

	/// <summary>
	/// Each static registry is checked for null before it is cleared, so this can run before any of
	/// those lists exist.
	/// </summary>
	public static void ClearCaches() {
		// clear all caches of unity objects to avoid nullrefs caused by unity object persistence
		if (AI.allAI != null) {
			AI.allAI.Clear();
		}
		if (Stats.allStats != null) {
			Stats.allStats.Clear();
		}
		if (Plant.allPlants != null) {
			Plant.allPlants.Clear();
		}
		if (Pickup.allGems != null) {
			Pickup.allGems.Clear();
		}
		if (Pickup.allPickups != null) {
			Pickup.allPickups.Clear();
		}
		if (UpgradeItem.upgradeItems != null) {
			UpgradeItem.upgradeItems.Clear();
		}
		if (RobotUpgradePickup.allPickups != null) {
			RobotUpgradePickup.allPickups.Clear();
		}
	}

	/// <summary>
	/// Countdown in seconds to the next network check in Update; it starts at 1, so the first check
	/// comes about a second after becoming connected master.
	/// </summary>
	private float networkCheckTime = 1f;
	/// <summary>
	/// SwitchQuality counts an FPS below 30 as low and above 59 as high, which is just under the
	/// targetFrameRate of 60 set in Start.
	/// </summary>
	float minFPS = 30;
	float maxFPS = 59;

	/// <summary>
	/// Time at which the current low or high FPS stretch began; zero means no stretch is in
	/// progress.
	/// </summary>
	float lowFPSStart;
	float highFPSStart;

	/// <summary>
	/// Static and shared by CheckAutoQuality and SwitchQuality; it mirrors the saved
	/// autoDisableEffects preference.
	/// </summary>
	internal static bool effectsDisabled = false;

	void Start() {
		if (!Application.isPlaying) return;

		// memory fragmentation prevention
		object[] data = new object[preallocate];
		// Allocates preallocate (10240) blocks of 1 KB each, about 10 MB, then drops the array so
		// the blocks are left to the garbage collector.
		for (int i = 0; i < preallocate; ++i) {
			data[i] = new byte[1024]; // change the size arg to whatever amount you like
		}
		data = null;

		Application.targetFrameRate = 60;
		PhotonNetwork.sendRateOnSerialize = 5;
		lastInterval = Time.realtimeSinceStartup;

		UpdateScorchCount();
		frames = 0;

		// automatic quality settings
		if (PlayerPrefs.GetInt("automaticQuality",0) == 1) {
			int lastqual = QualitySettings.GetQualityLevel();
			// Restores the last level chosen automatically, falling back to the current level when
			// nothing was saved.
			int qual = PlayerPrefs.GetInt("autoLastQuality", lastqual);
			bool fx = PlayerPrefs.GetInt("autoDisableEffects", 0) == 1;
			if (qual != lastqual) {
				QualitySettings.SetQualityLevel(qual);
			}
			if (fx) {
				effectsDisabled = true;
			}
			// CheckAutoQuality re-enables effects whenever the quality level is above 0, so a
			// saved disable flag only lasts at level 0.
			CheckAutoQuality();
		}
	}

	void Update() {
		// automatic quality settings
		if (GameGUIManager.instance.automaticQuality) {
			++frames;
			float currentTime = Time.realtimeSinceStartup;
			//Measure the FPS
			if (currentTime > lastInterval + updateFPSInterval) {
				// The value is an average over the interval, for example 200 frames in 4.0 seconds
				// gives 50 fps.
				fps = (float)(frames / (currentTime - lastInterval));
				//Zero the frames
				frames = 0;
				lastInterval = currentTime;
			}

			if (NetworkManager.timeSinceLevelLoad > 1f) { // give some initial time for loading
				SwitchQuality(fps);
			}
		}

		// update network quality
		if (NetworkManager.connected && NetworkManager.isMaster) {
			if (networkCheckTime > 0f) {
				networkCheckTime -= Time.deltaTime;
			}
			else {
				networkCheckTime = 1f;
				ping = PhotonNetwork.GetPing();
				bool found = false;
				// Network quality counts as low if our ping is above 250 ms, if traffic either way
				// is above 30 KB/s, or if any player's ping custom property is above 250; a
				// missing or unparsable value counts as 0.
				if (ping > 250 || networkKBsOut > 30 || networkKBsIn > 30) {
					found = true;
				}
				else {
					for (int j = 0; j < PhotonNetwork.playerList.Length; ++j) {
						int tping = 0;
						if (PhotonNetwork.playerList[j].customProperties.ContainsKey("ping")) {
							int.TryParse((string)PhotonNetwork.playerList[j].customProperties["ping"], out tping);
						}
						if (tping > 250) {
							found = true;
							break;
						}
					}
				}
				if (found) {
					lastLow = Time.realtimeSinceStartup;
					networkQualityLow = true;
				}
				else {
					// Quality stays low for 30 seconds after the last spike; a lastLow of 0 means
					// no spike has happened yet.
					if (lastLow == 0 || Time.realtimeSinceStartup - lastLow > 30f) { // give 30 seconds after each spike
						networkQualityLow = false;
					}
					else {
						networkQualityLow = true;
					}
				}
				int newRate = 10;
				if (networkQualityLow) {
					// Integer division: with 70 AI this gives 5 - 20/10 = 3, for a range of 5 down
					// to 2; the normal branch with 40 AI gives 10 - 2 = 8, for a range of 10 down
					// to 5.
					newRate = 5 - Mathf.Clamp(AI.allAI.Count - 50, 0, 30) / 10;
				}
				else {
					newRate = 10 - Mathf.Clamp(AI.allAI.Count - 20, 0, 50) / 10;
				}
				if (newRate != PhotonNetwork.sendRateOnSerialize) {
					PhotonNetwork.sendRateOnSerialize = newRate;
					Debug.Log("NEW SEND RATE: " + newRate);
				}
			}
		}
	}
	
	public float maxScorchMarks = 1000f;
	public float maxGoops = 1000f;
	public void UpdateScorchCount()
	{
		// Level 2 gives 20 + 40 = 60; Start calls this, so the 1000 defaults hold only until then.
		maxScorchMarks = 20 + 20 * QualitySettings.GetQualityLevel();
		maxGoops = 20 + 20 * QualitySettings.GetQualityLevel();	
	}
	
	int preallocate = 10240;

	public float zoomDofAperture = 8f;
	public float normalDofAperture = 20f;

	/// <summary>
	/// This and the next two setters do nothing if the camera has no SetCameraFX.
	/// </summary>
	public void SetSSAO(bool on) {
		SetCameraFX fx = MouseOrbitAndZoomCamera.instance.GetComponent<SetCameraFX>();
		if (fx) {
			fx.SetSSAO(on);
		}
	}

	public void SetDepthOfField(bool on) {
		SetCameraFX fx = MouseOrbitAndZoomCamera.instance.GetComponent<SetCameraFX>();
		if (fx) {
			fx.SetDepthOfField(on);
		}
	}

	public void SetBloom(bool on) {
		SetCameraFX fx = MouseOrbitAndZoomCamera.instance.GetComponent<SetCameraFX>();
		if (fx) {
			fx.SetBloom(on);
		}
	}

	public void SetShadow(bool on) {
		QualitySettings.shadowCascades = on ? 2 : 0;
		// Shadows are "off" through a near-zero distance and no cascades.
		QualitySettings.shadowDistance = on ? 100f : 0.001f;
	}

	public void CheckAutoQuality() {
		if (PlayerPrefs.GetInt("automaticQuality",0) == 1) {
			if (QualitySettings.GetQualityLevel() > 0) {
				effectsDisabled = false;
			}
			SetCameraFX fx = MouseOrbitAndZoomCamera.instance.GetComponent<SetCameraFX>();
			if (effectsDisabled) {
				fx.DisableEffects();
			}
			else {
				fx.EnableEffects();
			}
		}
	}

	void SwitchQuality(float fps) {
		// A step down needs more than 5 seconds below 30 fps and more than 5 seconds since the
		// last drop; at level 0 the step turns effects off instead, and only once.
		if (fps < minFPS) {
			if (lowFPSStart == 0) {
				lowFPSStart = Time.realtimeSinceStartup;
			}
			if (Time.realtimeSinceStartup - lowFPSStart > 5f && Time.realtimeSinceStartup - lastDown > 5f) {
				lastDown = Time.realtimeSinceStartup;
				if (QualitySettings.GetQualityLevel() == 0) {
					UpdateScorchCount();
					if (!effectsDisabled) {
						PlayerPrefs.SetInt("autoDisableEffects", 1);
						Debug.Log("already at lowest, turning off effects");
						SetCameraFX fx = MouseOrbitAndZoomCamera.instance.GetComponent<SetCameraFX>();
						fx.DisableEffects();
						effectsDisabled = true;
						BlissManager.instance.UpdateFoliage();
					}
				}
				else {
					Debug.Log ("frame rate too low for 5 seconds, dropping quality");
					QualitySettings.DecreaseLevel();
					UpdateScorchCount();
				}
				PlayerPrefs.SetInt("autoLastQuality", QualitySettings.GetQualityLevel());
			}
		}
		else {
			lowFPSStart = 0;
		}
		
		if (fps > maxFPS) {
			// A step up needs 60 seconds since the last drop, and the 5 second high stretch starts
			// only after that. For example, after a drop at t=100 and steady high FPS, the stretch
			// starts past 160 and quality rises past 165. Effects come back before the level
			// rises.
			if (lastDown == 0 || Time.realtimeSinceStartup - lastDown > 60f) { // at least one minute without issues
				if (highFPSStart == 0) {
					highFPSStart = Time.realtimeSinceStartup;
				}
				if (Time.realtimeSinceStartup - highFPSStart > 5f) {
					Debug.Log ("frame rate high for 5 seconds, increase quality");
					highFPSStart = 0;
					if (effectsDisabled) {
						PlayerPrefs.SetInt("autoDisableEffects", 0);
						Debug.Log ("turning on effects");
						SetCameraFX fx = MouseOrbitAndZoomCamera.instance.GetComponent<SetCameraFX>();
						fx.EnableEffects();
						effectsDisabled = false;
					}
					else {
						Debug.Log ("INCREASING QUALITY");
						QualitySettings.IncreaseLevel();
					}
					PlayerPrefs.SetInt("autoLastQuality", QualitySettings.GetQualityLevel());
				}
			}
			else {
				highFPSStart = 0;
			}
		}
		else {
			highFPSStart = 0;
		}
	}

	void OnGUI() {
		if (NetworkManager.connected && ping >= 250) {
			GUI.color = Color.white;
			// The white label, drawn one pixel higher and to the right, sits under the red one as
			// a shadow.
			GUI.Label(new Rect(1, Screen.height - 21, 200, 20), "HIGH PING: " + ping);
			GUI.color = Color.red;
			GUI.Label(new Rect(0, Screen.height - 20, 200, 20), "HIGH PING: " + ping);
		}
	}
}
