/*
 * Logs its inspector-set achievement key through WebSocial when Achieved is called, and reports an
 * empty key at Awake.
 */
using UnityEngine;

public class Achievement : GameEventListener {

	public string achievement;

	// Use this for initialization
	 public override void Awake () {
		base.Awake();
		if (string.IsNullOrEmpty(achievement))
		{
			Debug.LogError("Missing achievement name");
		}
	}

	internal void Achieved()
	{
		if (!string.IsNullOrEmpty(achievement))
		{
			WebSocial.instance.LogAchievement(achievement);
		}
	}

}
