/// <summary>
/// Sets the animator's named bool to true each time this object is enabled.
/// </summary>
public class SetAnimatorOnActivate : UnityEngine.MonoBehaviour
{
	public UnityEngine.Animator animator;
	public string boolName = "play";

	private void OnEnable()
	{
		this.animator.SetBool(this.boolName, true);
	}
}
