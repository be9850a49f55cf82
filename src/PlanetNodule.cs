/*
 * Turns a nodule into its revived form once its Stats health reaches maxHealth. Update polls
 * health; Revive then messages other components on this GameObject, restores the stats, swaps the
 * two display objects and disables this component.
 */
using UnityEngine;

[RequireComponent (typeof (BlissSampler))]
[RequireComponent (typeof(Stats))]
public class PlanetNodule : MonoBehaviour
{
	public GameObject onRevivedShowThis;
	public GameObject onReviveHideThis;
	BlissSampler bs;
	Stats stats;
	public SoundController sound;
	public int healing = 5;
	public float healTime = 0.5f;
	private float nextHeal;
	
	void Awake()
	{
		onRevivedShowThis.SetActive(false);
		if(onReviveHideThis)
			onReviveHideThis.SetActive(true);
		bs = GetComponent<BlissSampler>();
		stats = GetComponent<Stats>();
		stats.isBlissHealing = true;
		sound = GetComponent<SoundController>();
	}
	void Update()
	{
		if(stats.health >= stats.maxHealth)
		{
			Revive();
		}
	}
	
	public void Revive()
	{
		SendMessage("OnRevive", SendMessageOptions.DontRequireReceiver);
		stats.ReviveFull();
		onRevivedShowThis.SetActive(true);
		if(onReviveHideThis)
			onReviveHideThis.SetActive(false);
		// Disabling the component stops Update, so the health poll cannot trigger Revive a second
		// time.
		enabled = false;
		if(Level.instance.Started())
		{
			SoundManager.instance.PlayClipAtPoint(SoundManager.instance.noduleHealedSound, transform.position, 0);
		}

	}
}
