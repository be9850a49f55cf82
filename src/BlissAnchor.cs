/*
 * Shows a circular ground marker for a Booster's area of effect, tinted by whether the booster's
 * amount is negative. Enable grows the marker from zero to the booster's range while the "on"
 * animation plays, and Disable shrinks it from the range to zero with "off". Update sets the scale
 * each frame from the elapsed fraction of the animation's length. The object starts inactive and
 * deactivates itself once an animation's duration has passed.
 */
using UnityEngine;

public class BlissAnchor : MonoBehaviour
{
    public Booster booster;

    float animationStart;
    float range;
    float height = 0.1f;

    public Color badBlissColour;
    public Color goodBlissColour;
    public Renderer effect;

    public LayerMask layerGround;

    bool animating;
    float animationTime;
    bool disable;

    public void MoveToGround()
    {
        // The ray starts one unit above the current position, so a marker slightly below ground
        // still finds it. It only moves when ground lies within 10 units of the ray start.
        Ray r = new Ray(transform.position + Vector3.up, -Vector3.up);
        RaycastHit hit = new RaycastHit();

        if (Physics.Raycast(r, out hit, 10.0f, layerGround))
        {
            transform.position = hit.point + Vector3.up * 0.02f;
        }
    }

    public void Enable()
    {
        if (!booster)
            return;

        range = booster.range;
        MoveToGround();

        transform.localScale = new Vector3(0, height, 0);
        gameObject.SetActive(true);
        disable = false;
        animation.Play("on");
        animationTime = animation["on"].length;
        animationStart = NetworkManager.time;
        animating = true;

        if (booster.boostAmount < 0)
        {
            effect.material.SetColor("_TintColor", badBlissColour);
        }
        else
        {
            effect.material.SetColor("_TintColor", goodBlissColour);
        }
    }

    public void Disable()
    {
        // This test is false once the component has been destroyed, so a destroyed marker is
        // skipped.
        if (this)
        {
            MoveToGround();
            // Disable starts from the range stored by Enable, because range is only read from the
            // booster there.
            transform.localScale = new Vector3(range, height, range);
            gameObject.SetActive(true);
            disable = true;
            animation.Play("off");
            animationTime = animation["off"].length;
            animationStart = NetworkManager.time;
            animating = true;
        }
    }

    public void Awake()
    {
        animation.Stop();
        gameObject.SetActive(false);
    }

    public void Update()
    {
        if (animating)
        {
            // Example: range 4 and a 2 s animation. At 0.5 s, f is 0.25, so growing shows width 1
            // and shrinking shows width 3.
            float f = (NetworkManager.time - animationStart) / animationTime;

            if (f > 1f)
            {
                // Deactivating the object stops Update from being called, which ends the
                // animation.
                gameObject.SetActive(false);
            }

            if (disable)
                f = 1f - f;

            float bw = range * f;

            transform.localScale = new Vector3(bw, height, bw);
        }
    }
}
