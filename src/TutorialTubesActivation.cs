/*
 * Once activationDelay seconds of NetworkManager.time have passed since Start, this enables every
 * listed tube and then destroys itself, so it fires only once.
 */
using UnityEngine;

public class TutorialTubesActivation : MonoBehaviour
{
	public MonsterTube[] tubes;

	float activationTime;
	public float activationDelay = 2;

	void Start()
	{
		activationTime = NetworkManager.time;
	}

	void Update()
	{
		if (NetworkManager.time - activationTime > activationDelay)
		{
			for (int i = 0; i < tubes.Length; i++)
			{
				tubes[i].enabled = true;
			}
			Destroy(gameObject);
		}
	}
}
