/// <summary>
/// Adds a random shake rotation to the object's starting local rotation in LateUpdate, unless the
/// GUI manager has disabled screen shake.
/// </summary>
public class Shake : UnityEngine.MonoBehaviour
{
	public float amplitude;
	public float speed;
	private UnityEngine.Quaternion originalRotation;
	public bool onTopOfAnimation;

	private void Start()
	{
		this.originalRotation = base.transform.localRotation;
    }

	private void LateUpdate()
	{
		if (GameGUIManager.instance.disableScreenshake)
		{
			return;
		}
		if (this.amplitude != 0f && this.speed != 0f)
		{
			// With onTopOfAnimation, the rotation is not reset first, so the shake adds to
			// whatever rotation the object already has this frame.
			if (!this.onTopOfAnimation)
			{
				base.transform.localRotation = this.originalRotation;
			}
			base.transform.Rotate(this.amplitude * (0.5f * UnityEngine.Vector3.one - SmoothRandom.GetVector3(this.speed)));
		}
		else if (!this.onTopOfAnimation)
		{
			base.transform.localRotation = this.originalRotation;
		}
	}
}
