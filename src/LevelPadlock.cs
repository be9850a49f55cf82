/*
 * Padlock visual: Awake hides the effect, and Unlock shows it and fires the animator's "unlock"
 * trigger.
 */
using UnityEngine;

public class LevelPadlock : MonoBehaviour {
    
	public Animator animator;
	public GameObject fx;
	
	void Awake()
	{
		fx.SetActive(false);
	}
	
	public void Unlock()
	{
		fx.SetActive(true);
		animator.SetTrigger("unlock");
	}
}
