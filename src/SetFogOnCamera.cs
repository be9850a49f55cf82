/// <summary>
/// Overrides the global fog setting only while this camera renders, saving it before and restoring
/// it after.
/// </summary>
public class SetFogOnCamera : UnityEngine.MonoBehaviour
{
    private bool lastFog;
    public bool fogEnabled = true;

    public void OnPreRender()
    {
        this.lastFog = UnityEngine.RenderSettings.fog;
        UnityEngine.RenderSettings.fog = this.fogEnabled;
    }

    public void OnPostRender()
    {
        UnityEngine.RenderSettings.fog = this.lastFog;
    }
}
