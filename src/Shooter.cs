/// <summary>
/// Sends a "Damage" message, passing itself, to the target's components.
/// </summary>
public class Shooter : UnityEngine.MonoBehaviour
{
    private void Shoot(UnityEngine.Transform target)
    {
        target.SendMessage("Damage", this);
    }
}
