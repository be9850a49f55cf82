/// <summary>
/// Picks one clip at random from songs on Awake and plays it through source.
/// </summary>
public class RandomMusicChoser : UnityEngine.MonoBehaviour
{
	public UnityEngine.AudioClip[] songs;
	public UnityEngine.AudioSource source;
	
	private void Awake()
	{
		source.clip = songs[UnityEngine.Random.Range(0, songs.Length)];
		source.Play();
	}
}
