public class SetCameraFX : UnityEngine.MonoBehaviour
{
	public bool overrideTargetToPlayer;
	/// <summary>
	/// Static, so one SetBlur call reaches every camera with this component, and each applies it in
	/// Update.
	/// </summary>
	public static bool blurEffect = false;
	private Blur blur;

	private void Start()
	{
		this.blur = base.GetComponent<Blur>();
		MouseOrbitAndZoomCamera component = base.GetComponent<MouseOrbitAndZoomCamera>();
		if (component && Player.me)
		{
			// Keeps a target set in the inspector unless overrideTargetToPlayer is on.
			if (!component.target || this.overrideTargetToPlayer)
			{
				component.target = Player.me.cameraTarget;
			}
		}
		DepthOfFieldScatter component2 = base.GetComponent<DepthOfFieldScatter>();
		SSAOEffect component3 = base.GetComponent<SSAOEffect>();
		if (component2)
		{
			if (component)
			{
				// Depth of field focuses on the orbit camera's target.
				component2.focalTransform = component.target;
			}
			component2.enabled = true;
		}
		if (component3)
		{
			component3.enabled = true;
		}
        // Saved SSAO and depth of field choices only apply when automatic quality is stored and
        // turned off. Otherwise both stay on from the steps above.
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
		SSAOEffect component = base.GetComponent<SSAOEffect>();
		if (component)
		{
			component.enabled = on;
		}
        AmbientObscurance comp2 = base.GetComponent<AmbientObscurance>();
        if (comp2)
        {
            comp2.enabled = on;
        }
	}

	public void SetDepthOfField(bool on)
	{
		DepthOfFieldScatter component = base.GetComponent<DepthOfFieldScatter>();
		if (component)
		{
			component.enabled = on;
		}
	}

	public void SetBloom(bool on)
	{
		Bloom component = base.GetComponent<Bloom>();
		if (component)
		{
			component.enabled = on;
		}
	}

	/// <summary>
	/// Also clears the GUI manager's settings so the menus show the effects as off.
	/// </summary>
	public void DisableEffects()
	{
		DepthOfFieldScatter component = base.GetComponent<DepthOfFieldScatter>();
		if (component)
		{
			component.enabled = false;
		}
		SSAOEffect component2 = base.GetComponent<SSAOEffect>();
		if (component2)
		{
			component2.enabled = false;
		}
		Bloom component3 = base.GetComponent<Bloom>();
		if (component3)
		{
			component3.enabled = false;
		}
		if (GameGUIManager.instance)
		{
			GameGUIManager.instance.SetSSAO(false);
			GameGUIManager.instance.SetDepthOfField(false);
			GameGUIManager.instance.SetBloom(false);
		}
	}

	public void EnableEffects()
	{
		DepthOfFieldScatter component = base.GetComponent<DepthOfFieldScatter>();
		if (component)
		{
			component.enabled = true;
		}
		SSAOEffect component2 = base.GetComponent<SSAOEffect>();
		if (component2)
		{
			component2.enabled = true;
		}
		Bloom component3 = base.GetComponent<Bloom>();
		if (component3)
		{
			component3.enabled = true;
		}
		if (GameGUIManager.instance)
		{
			// Sets the GUI manager's flags directly, where DisableEffects goes through its
			// setters.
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

	public static void SetBlur(bool on)
	{
		SetCameraFX.blurEffect = on;
	}
}
