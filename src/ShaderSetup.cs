/// <summary>
/// Holds scene-wide shader settings: it maps basic shaders to outline versions and publishes a
/// cubemap as the global _Cube texture. The instance property finds the component on first use and
/// caches it.
/// </summary>
public class ShaderSetup : UnityEngine.MonoBehaviour
{
	[System.Serializable]
	public class OutlineShaderMap
	{
		public UnityEngine.Shader basicShader;
		public UnityEngine.Shader outlineShader;
	}


	public static ShaderSetup _instance;
	public ShaderSetup.OutlineShaderMap[] outlineShaders;
	public UnityEngine.Cubemap cubeMap;

	public static ShaderSetup instance
	{
		get
		{
			if (!ShaderSetup._instance)
			{
				ShaderSetup._instance = (UnityEngine.Object.FindObjectOfType(typeof(ShaderSetup)) as ShaderSetup);
			}
			return ShaderSetup._instance;
		}
	}

	public UnityEngine.Shader GetOutlineShader(UnityEngine.Shader s)
	{
		for (int i = 0; i < this.outlineShaders.Length; i++)
		{
			if (this.outlineShaders[i].basicShader == s)
			{
				return this.outlineShaders[i].outlineShader;
			}
		}
		// Shaders with no entry come back unchanged.
		return s;
	}

    /// <summary>
    /// Setting the texture on every enable as well as in Start restores it when the component is
    /// switched off and on again.
    /// </summary>
    private void OnEnable()
    {
        this.SetShaderVariables();
    }

    private void Start()
	{
		this.SetShaderVariables();
	}

	private void SetShaderVariables()
	{
		UnityEngine.Shader.SetGlobalTexture("_Cube", this.cubeMap);
	}
}
