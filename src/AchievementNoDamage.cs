/*
 * Grants the achievement on level win unless any tracked Stats reported health below its maximum;
 * once damaged, later changes are ignored.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementNoDamage : Achievement {
	
	public List<Stats> stats;
	bool damaged;
	
	public override void OnStatsChange (Stats s)
	{
		base.OnStatsChange (s);
		
		if (damaged){
			return;
		}
		
		if (stats.Contains(s) && s.health < s.maxHealth){
			damaged = true;
		}
	}

	public override void OnLevelWin ()
	{
		base.OnLevelWin ();
		
		if (damaged == false){
			Achieved ();
		}
	}
}
