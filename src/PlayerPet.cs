/// <summary>
/// Keeps the player it was deployed by and, on Start during play, registers with that owner if one
/// was set.
/// </summary>
public class PlayerPet : UnityEngine.MonoBehaviour
{
	///<summary>
	///Owning player
	///</summary>
	internal Player owner;
	public string researchName = string.Empty;

	private void Start ()
	{
		if (UnityEngine.Application.isPlaying && owner) {
			owner.AttachPet (this);
		}
	}

	private void OnDeployBy (Player p)
	{
		owner = p;
	}
}
