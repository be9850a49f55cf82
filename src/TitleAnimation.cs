/*
 * Controls a title object's show and hide animations and sound.
 */
using UnityEngine;

public class TitleAnimation : MonoBehaviour 
{
	Vector3 startPosition;
	
	void Awake()
	{
		Reset();
	}
	
	public void Reset()
	{
        Debug.Log("------- reset title");
        // Playing, sampling and stopping poses the object at the start of "show" without running
        // it.
        animation.Play("show");
        animation.Sample();
        animation.Stop();
	}
	
	public void Hide()
	{
        animation.Play("hide");
        Debug.Log("------- hide title");
	}
	
	public void Show()
	{
        Debug.Log("------- show title");
        animation.Rewind();
        animation.Play("show");
        audio.Play();
	}
}
