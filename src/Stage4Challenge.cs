/*
 * Challenge variant that caches every MonsterTube in the scene on awake. Twenty seconds after the
 * level-start script, it spawns a shockwave effect and breaks the soldier tubes.
 */
using UnityEngine;

public class Stage4Challenge : StageChallenge
{
	private MonsterTube[] monsterTubes;
	public GameObject shockWaveEffect;
	public Transform shockwaveTransform;

	public override void AwakeListener()
	{
		base.AwakeListener();

		monsterTubes = GameObject.FindObjectsOfType(typeof(MonsterTube)) as MonsterTube[];
	}

	public override void OnLevelStartScriptFinished()
	{
		Debug.Log("STARTED!");

		base.OnLevelStartScriptFinished();

		StartCoroutine(BreakTubes());
	}

	/// <summary>
	/// After the shockwave, each living tube with the soldier base name takes maxHealth + 1
	/// electrical damage, one tube per frame. Destroyed or dead tubes are skipped.
	/// </summary>
	System.Collections.IEnumerator BreakTubes()
	{
		yield return new WaitForSeconds(20f);

		Instantiate(shockWaveEffect, shockwaveTransform.position, shockwaveTransform.rotation);
		
		yield return new WaitForSeconds(0.1f);

		for (int i=0; i<monsterTubes.Length; i++)
		{
			if (monsterTubes[i])
			{
				if (!monsterTubes[i].dead)
				{
                    if (monsterTubes[i].baseName == "Monster Tube With Soldier")
                    {
                        monsterTubes[i].Damage(null, monsterTubes[i].maxHealth + 1, Damageable.DamageType.ELECTRICAL);

                        yield return null;
                    }
				}
			}
		}
	}
}
