/*
 * Slides the door between its starting position and an offset when OnOpenGate or OnCloseGate is
 * called. Start records the position and turns openDiff into world space. Each open or close call
 * records NetworkManager.time and sets a moving flag. Update then interpolates from elapsed time
 * and plays the matching sound once per move.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
	public bool open;
	public float startMoveTime;
	Vector3 startPosition;

	public Vector3 openDiff = Vector3.left;
	public float timeToClose = 1;
	public float timeToOpen = 1;

	public AudioClip openSound;
	public AudioClip closeSound;

	bool opening;
	bool closing;

	bool openSoundPlayed;
	bool closeSoundPlayed;

	void Update()
	{
		if(closing == true)
		{
			// Fraction of the move done, e.g. 0.5 s elapsed with timeToClose 1 gives 0.5, halfway;
			// Lerp clamps values past 1 to the end point.
			float perc = (NetworkManager.time-startMoveTime)/timeToClose;
			if(perc > 1)
				closing = false;
			transform.position = Vector3.Lerp(openDiff+startPosition, startPosition, perc);
			if(closeSoundPlayed == false && NetworkManager.timeScale > 0)
			{
				closeSoundPlayed = true;
				audio.clip = closeSound;
				audio.Play();
			}
		}
		else if(opening == true)
		{
			if(openSoundPlayed == false && NetworkManager.timeScale > 0)
			{
				openSoundPlayed = true;
				audio.clip = openSound;
				audio.Play();
			}

			float perc = (NetworkManager.time-startMoveTime)/timeToOpen;
			if(perc > 1)
				opening = false;
			transform.position = Vector3.Lerp(startPosition, openDiff+startPosition, perc);
		}
	}

	void Start()
	{
		startPosition = transform.position;
		// Converts the local offset to a world direction, so the door slides along its own facing.
		openDiff = transform.TransformDirection(openDiff);

		if(open)
			transform.position = startPosition+openDiff;
	}

	void CloseDoor()
	{
		// Already closed means nothing happens, so repeated close calls leave the door, timer and
		// sound alone.
		if(open == true)
		{
			startMoveTime = NetworkManager.time;
			closing = true;
			opening = false;
			open = false;
			closeSoundPlayed = false;
		}
	}

	public void OnOpenGate()
	{ 
		OpenDoor();
	}

	public void OnCloseGate()
	{
		CloseDoor();
	}

	void OpenDoor()
	{
		if(open == false)
		{
			startMoveTime = NetworkManager.time;
			opening = true;
			open = true;
			openSoundPlayed = false;
		}
	}

}
