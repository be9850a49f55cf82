/*
 * On-screen effect menu. An FX button opens a scrolling list of the explosions prefabs, and each
 * entry spawns its prefab through the recycler 2 units above the local player with the player's
 * rotation; CLOSE hides the list again.
 */
using UnityEngine;

public class ExplosionFXTester : MonoBehaviour
{
	public GameObject[] explosions;

	private bool menuOpen;

	private Vector2 scrollPos;

	public ExplosionFXTester()
	{
	}

	private void OnGUI()
	{
		if (!this.menuOpen)
		{
			if (GUI.Button(new Rect(800f * XGUI.gscale, 0f * XGUI.gscale, 150f * XGUI.gscale, 50f * XGUI.gscale), "FX"))
			{
				this.menuOpen = true;
			}
		}
		else
		{
			// Content height allows 60 scaled units per entry, matching each 50-unit button plus
			// the 10-unit gap added below.
			this.scrollPos = GUI.BeginScrollView(new Rect(800f * XGUI.gscale, 100f * XGUI.gscale, 420f * XGUI.gscale, 400f * XGUI.gscale), this.scrollPos, new Rect(0f, 0f, 400f * XGUI.gscale, 60f * XGUI.gscale * (float)this.explosions.Length));
			Rect rect = new Rect(0f, 0f, 350f * XGUI.gscale, 50f * XGUI.gscale);
			for (int i = 0; i < (int)this.explosions.Length; i++)
			{
				if (GUI.Button(rect, this.explosions[i].name))
				{
					RecycleManager.instance.InstantiateGameObject(this.explosions[i], Player.me.transform.position + Vector3.up * 2f, Player.me.transform.rotation);
				}
				rect.y = rect.y + (rect.height + 10f * XGUI.gscale);
			}
			GUI.EndScrollView();
			if (GUI.Button(new Rect(800f * XGUI.gscale, 0f * XGUI.gscale, 150f * XGUI.gscale, 50f * XGUI.gscale), "CLOSE"))
			{
				this.menuOpen = false;
			}
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
	}
}
