/// <summary>
/// Sets up a camera's post effects by pointing the orbit and depth of field at the player and
/// turning on depth of field and SSAO. It then applies saved quality choices and lets
/// PerformanceManager check automatic quality. Public setters switch single effects. A static blur
/// flag is copied to every instance's Blur in Update.
/// </summary>
public class SetCameraFX : UnityEngine.MonoBehaviour
{
	public bool overrideTargetToPlayer;
	public static bool blurEffect = false;
	private Blur blur;

	private void Start()
	{
		this.blur = base.GetComponent<Blur>();
		MouseOrbitAndZoomCamera orbit = base.GetComponent<MouseOrbitAndZoomCamera>();
		if (orbit && Player.me)
		{
			// Uses the player's camera target when no target is set or when overrideTargetToPlayer
			// is on.
			if (!orbit.target || this.overrideTargetToPlayer)
			{
				orbit.target = Player.me.cameraTarget;
			}
		}
		DepthOfFieldScatter dof = base.GetComponent<DepthOfFieldScatter>();
		SSAOEffect ssao = base.GetComponent<SSAOEffect>();
		if (dof)
		{
			if (orbit)
			{
				dof.focalTransform = orbit.target;
			}
			dof.enabled = true;
		}
		if (ssao)
		{
			ssao.enabled = true;
		}
        // Saved ssao and depth-of-field values apply only when automaticQuality is stored and is
        // not 1, and a stored 1 means on. Because the effects were just enabled above, a missing
        // key leaves them on.
        if (UnityEngine.PlayerPrefs.HasKey("automaticQuality") && UnityEngine.PlayerPrefs.GetInt("automaticQuality") != 1)
        {
            if (UnityEngine.PlayerPrefs.HasKey("ssao"))
            {
                this.SetSSAO(UnityEngine.PlayerPrefs.GetInt("ssao", 1) == 1);
            }
            if (UnityEngine.PlayerPrefs.HasKey("depthOfField"))
            {
                this.SetDepthOfField(UnityEngine.PlayerPrefs.GetInt("depthOfField", 1) == 1);
            }
        }
        PerformanceManager.instance.CheckAutoQuality();
    }

	public void SetSSAO(bool on)
	{
		SSAOEffect ssao = base.GetComponent<SSAOEffect>();
		if (ssao)
		{
			ssao.enabled = on;
		}
        // SSAO also switches an AmbientObscurance on the same camera.
        AmbientObscurance obscurance = base.GetComponent<AmbientObscurance>();
        if (obscurance)
        {
            obscurance.enabled = on;
        }
	}

	public void SetDepthOfField(bool on)
	{
		DepthOfFieldScatter dof = base.GetComponent<DepthOfFieldScatter>();
		if (dof)
		{
			dof.enabled = on;
		}
	}

	public void SetBloom(bool on)
	{
		Bloom bloom = base.GetComponent<Bloom>();
		if (bloom)
		{
			bloom.enabled = on;
		}
	}

	public void DisableEffects()
	{
		DepthOfFieldScatter dof = base.GetComponent<DepthOfFieldScatter>();
		if (dof)
		{
			dof.enabled = false;
		}
		SSAOEffect ssao = base.GetComponent<SSAOEffect>();
		if (ssao)
		{
			ssao.enabled = false;
		}
		Bloom bloom = base.GetComponent<Bloom>();
		if (bloom)
		{
			bloom.enabled = false;
		}
		// Also clears the GUI manager's settings through its setters, while EnableEffects writes
		// the manager's fields directly.
		if (GameGUIManager.instance)
		{
			GameGUIManager.instance.SetSSAO(false);
			GameGUIManager.instance.SetDepthOfField(false);
			GameGUIManager.instance.SetBloom(false);
		}
	}

	public void EnableEffects()
	{
		DepthOfFieldScatter dof = base.GetComponent<DepthOfFieldScatter>();
		if (dof)
		{
			dof.enabled = true;
		}
		SSAOEffect ssao = base.GetComponent<SSAOEffect>();
		if (ssao)
		{
			ssao.enabled = true;
		}
		Bloom bloom = base.GetComponent<Bloom>();
		if (bloom)
		{
			bloom.enabled = true;
		}
		if (GameGUIManager.instance)
		{
			GameGUIManager.instance.ssao = true;
			GameGUIManager.instance.depthOfField = true;
			GameGUIManager.instance.bloom = true;
		}
	}

	public void Update()
	{
		if (this.blur && this.blur.enabled != SetCameraFX.blurEffect)
		{
			this.blur.enabled = SetCameraFX.blurEffect;
		}
	}

	/// <summary>
	/// Takes effect on each instance's next Update.
	/// </summary>
	public static void SetBlur(bool on)
	{
		SetCameraFX.blurEffect = on;
	}
}
