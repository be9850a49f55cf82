/*
 * Once the level start script finishes, this gives the local player a turret built from the
 * configured turret's research name. It can also collect one rail, filling mini-turret slots by
 * array index and recycling any turret a slot refuses, and applies armour when the level is
 * positive.
 */
using UnityEngine;

public class EquipTheSpider : GameEventListener
{
	public TurretAI turret;

	public bool rail;

	public TurretAI[] railTurrets;

	public int armourLevel;

	public EquipTheSpider()
	{
	}

	public override void OnLevelStartScriptFinished()
	{
		if (this.turret)
		{
			TurretAI turretAI = LevelPersistence.instance.CreateTurret(this.turret.researchName);
			if (turretAI)
			{
				Player.me.Pickup(turretAI);
			}
		}
		if (this.rail)
		{
			Shop.instance.CollectRail(1, Player.me);
			for (int i = 0; i < (int)this.railTurrets.Length; i++)
			{
				TurretAI railTurret = LevelPersistence.instance.CreateTurret(this.railTurrets[i].researchName);
				if (!Player.me.AddMiniTurret(railTurret, i))
				{
					RecycleManager.instance.Recycle(railTurret.gameObject);
				}
			}
		}
		if (this.armourLevel > 0)
		{
			Shop.instance.CollectSpiderArmour(this.armourLevel);
		}
	}
}
