/*
 * Blinks a half-transparent black icon two units above this object, pinned inside the screen edges
 * when the point lies off screen.
 */
using UnityEngine;

public class DeadTurretWarning : MonoBehaviour 
{
    public Texture2D turretTexture;

    void OnGUI()
    {
        GUI.depth = 0;
        Vector3 pos = McTools.WorldToGUIPos(transform.position + Vector3.up * 2f);
        
        float width = 64 * XGUI.gscale;
        float height = 64 * XGUI.gscale;

        // The position is made relative to the screen centre so it can be scaled toward an edge.
        pos.x -= Screen.width / 2;
        pos.y -= Screen.height / 2;

        bool show = true;

        // Scaling the whole vector keeps its direction. With x at 1200 on a 1920-wide screen and a
        // 64 px icon, x becomes 928 and y shrinks by the same factor.
        if (Mathf.Abs(pos.x) > Screen.width / 2 - width / 2f)
        {
            pos = (Screen.width / 2 - width / 2f) * pos / Mathf.Abs(pos.x);
        }
        if (Mathf.Abs(pos.y) > Screen.height / 2 - height / 2f)
        {
            pos = (Screen.height / 2 - height / 2f) * pos / Mathf.Abs(pos.y);
        }

        // The sine has a one-second period, and the icon is hidden for its positive half, so it
        // blinks once a second.
        if (Mathf.Sin(NetworkManager.time * Mathf.PI * 2) > 0)
        {
            show = false;
        }

        if (show)
        {
            GUI.color = new Color(0, 0, 0, 0.5f);
            Rect r = new Rect(pos.x + Screen.width / 2 - width / 2f, pos.y + Screen.height / 2 - height / 2f, width, height);
            Texture t = turretTexture;
            if(!t)
            {
                t = ObjectManager.instance.damageIndicator;
            }
            else
            {
                // The height follows the texture's aspect ratio, while the fallback indicator
                // keeps the square size.
                r.height = t.height * r.width / t.width;
            }
            GUI.DrawTexture(r, t);
        }
    }
}
