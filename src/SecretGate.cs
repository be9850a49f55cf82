/// <summary>
/// A portal that sends the player to a secret level. A collider on one of the triggerMe layers
/// entering its trigger starts a one-time coroutine. The coroutine marks the secret as reached,
/// pulls the player in while the portal swells, hides the player, fades to black and loads the
/// level once no dialogue is playing. LateUpdate animates the portal's scale from the time Expand
/// was called.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class SecretGate : UnityEngine.MonoBehaviour
{
	public UnityEngine.Object level;
	public string levelName;
	public UnityEngine.LayerMask triggerMe;
	private bool activated;
	public UnityEngine.Transform expandTransform;
	public TeleportingCamera teleportCamera;
	public UnityEngine.AudioClip teleportingSound;
	public UnityEngine.ParticleSystem fx;
	public float animationDelay = 1f;
	private bool dragging;
	private float expandStart = -10f;
	private float baseScale = 5f;
	private float minScale = 2f;
	private float effectSpeed = 2f;

	private void Awake()
	{
		// The component also runs in edit mode, so the level check and the self-destruction happen
		// only in play mode.
		if (UnityEngine.Application.isPlaying && !UnityEngine.Application.CanStreamedLevelBeLoaded(this.levelName))
		{
			UnityEngine.Debug.LogError("Cannot load " + this.levelName + " removing secret entrance");
			UnityEngine.Object.Destroy(base.gameObject);
		}
	}

	private void OnTriggerEnter(UnityEngine.Collider c)
	{
		// Tests the collider's layer bit against the mask, and activated makes the gate fire only
		// once.
		if (!this.activated && (this.triggerMe & 1 << c.gameObject.layer) != (UnityEngine.LayerMask)0)
		{
			this.activated = true;
			base.StartCoroutine(this.TeleportMe());
		}
	}

	private System.Collections.IEnumerator TeleportMe()
	{
        this.Expand();
		UnityEngine.AudioSource.PlayClipAtPoint(this.teleportingSound, base.transform.position);
		LevelPersistence.instance.SaveLevelProgress(this.levelName + " SECRET", true);
		Player.me.thirdPerson.enabled = false;
		this.dragging = true;
		GameGUIManager.instance.hideGUI = true;
		// With the default delay of 1, the player disappears at 0.5 s and the fade starts at 1 s.
		yield return new UnityEngine.WaitForSeconds(this.animationDelay / 2f);
		Player.me.gameObject.SetActive(false);
		yield return new UnityEngine.WaitForSeconds(this.animationDelay / 2f);
		NNFadeToColor.instance.SetupFade(UnityEngine.Color.clear, UnityEngine.Color.black, 0.5f);
		NNFadeToColor.instance.FadeIn();
		while (DialogueManager.instance.playing)
		{
			yield return null;
		}
		UnityEngine.Debug.Log("LOAD LEVEL");
		CampaignMap.instance.LoadSecretLevel(this.levelName);
		yield break;
	}

	private void LateUpdate()
	{
		if (UnityEngine.Application.isPlaying)
		{
			if (this.expandTransform)
			{
				// The scale is minScale plus a sine hump. With the defaults it goes from 2 up to 5
				// about 0.79 s after Expand and back to 2 at about 1.57 s. It then stays at 2
				// because the angle is clamped to pi.
				this.expandTransform.localScale = (this.minScale + (this.baseScale - this.minScale) * UnityEngine.Mathf.Sin(UnityEngine.Mathf.Clamp(this.effectSpeed * (NetworkManager.time - this.expandStart), 0f, 3.1415927f))) * UnityEngine.Vector3.one;
			}
            if (this.dragging)
            {
                UnityEngine.Vector3 a = this.expandTransform.position - Player.me.transform.position;
                // Moves the player 10 units per second and stops once the gap is within one
                // frame's step, so the player does not overshoot.
                if (a.magnitude > UnityEngine.Time.deltaTime * 10f)
                {
                    Player.me.transform.position += a.normalized * UnityEngine.Time.deltaTime * 10f;
                }
            }
		}
	}

    public void Expand()
    {
        this.expandStart = NetworkManager.time;
        if (this.fx)
        {
            this.fx.Play();
        }
    }
}
