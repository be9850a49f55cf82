/*
 * Removes its object a fixed time after it starts, either by making its Stats explode or by
 * spawning an optional explosion prefab and returning the object to RecycleManager. It can also
 * draw a shrinking countdown bar with an icon above the object. The timer uses
 * NetworkManager.time, and OnReviveRecycled restarts it when a recycled instance is reused.
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour {

	public float timeToLive = 3;
	public GameObject explosion;

	float startTime;
	bool destroying;
    Stats stats;

    public bool showTimer;
    public Texture2D icon;
    public Color highColour = Color.green;
    public Color midColour = Color.yellow;
    public Color lowColour = Color.red;

	void Start () {
		stats = GetComponent<Stats>();
		startTime = NetworkManager.time;
		destroying = true;
	}
	
	void Update () {
		// destroying is cleared by DestroyMe, so the object is removed only once per life even if
		// it stays around for more frames.
		if(destroying && NetworkManager.time - startTime > timeToLive)
		{
			DestroyMe();
		}		
	}
	
	void DestroyMe()
	{
		destroying = false;
		// Objects with Stats are left to Explode to remove them; only objects without Stats are
		// recycled here.
		if(stats)
			stats.Explode(0);
		else
		{
			if(explosion)
				RecycleManager.instance.InstantiateGameObject(explosion,transform.position,transform.rotation);
			
			RecycleManager.instance.Recycle(gameObject);
		}
	}
	
	void OnReviveRecycled()
	{
		startTime = NetworkManager.time;
		destroying = true;
		if(audio && audio.playOnAwake)
			audio.Play();
	}

    void OnGUI()
    {
        if (!showTimer || !destroying || Interaction.instance.GUIFade(transform) <= 0) return;

        Rect r = McTools.WorldToGUIRect(transform.position + new Vector3(0,1,0),(int)(XGUI.gscale * 64),(int)(XGUI.gscale*8),AnchorPosition.Above);
        Rect i = new Rect(r.center.x - 16 * XGUI.gscale,r.yMin-32*XGUI.gscale,32*XGUI.gscale,32*XGUI.gscale);

        GUI.color = Color.white;
        GUI.DrawTexture(i,icon);

        // f is the fraction of lifetime left. For example, timeToLive 3 with 0.75 s elapsed gives
        // 0.75, which draws a 48-unit bar at scale 1 in highColour.
        float f = 1f - ((NetworkManager.time - startTime)/timeToLive);
        r.width = XGUI.gscale * 64f * f;

        if(f < 0.25f)
            GUI.color = lowColour;
        else if(f < 0.5f)
            GUI.color = midColour;
        else
            GUI.color = highColour;

        GUI.DrawTexture(r,ObjectManager.instance.growBar);

        // The used (1 - f) part of the 64-unit width is drawn in black to the right of the
        // coloured fill.
        GUI.color = new Color(0,0,0,1);
        r.width = XGUI.gscale * 64f * (1-f);
        r.x = r.x + f*XGUI.gscale*64;
        GUI.DrawTexture(r,ObjectManager.instance.growBar);
    }
}
