/*
 * Shows one of four map-node renderers, picked by completion and survival mode, and animates that
 * node's scale and tint alpha. Pulse stores a scale curve, an alpha curve and a start time, and
 * Update evaluates them against NetworkManager.time every frame. Once the scale curve has run past
 * its last key, a highlighted node bobs on a sine wave instead. While its active renderer is
 * visible, the node turns to face the main camera. Awake must run in play mode first, because it
 * sets the base scale and the active renderer that Update relies on.
 */
using UnityEngine;

public class MapButton : MechanicalButton
{
    public Renderer foreground;
    public Renderer complete;
    public Renderer survivalForeground;
    public Renderer survivalComplete;
	private Vector3 baseScale;
	public bool highlighted;
	public bool survival;

	public Color normal;
	public Color highlight;
	
	private Renderer currentRenderer;

	void Awake()
	{
		if (Application.isPlaying) {

			// A zero alpha is taken to mean the inspector colour was never set, so the foreground
			// material's current tint is used instead.
			if (normal.a == 0) {
				normal = foreground.renderer.material.GetColor ("_TintColor");
			}
		
			// Every later scale is this captured scale times a factor, so changing the transform's
			// scale after Awake has no lasting effect.
			baseScale = transform.localScale;

			currentRenderer = foreground;
		}
	}
	
	/// <summary>
	/// The alpha animation writes to currentRenderer, so switching it here moves any running fade
	/// onto the newly shown renderer.
	/// </summary>
	public void SetComplete()
	{
		if( survival )
		{
			currentRenderer = survivalComplete;
			currentRenderer.enabled = true;
			survivalForeground.enabled = false;
			complete.enabled = false;
			foreground.enabled = false;
		}
		else
		{
			survivalComplete.enabled = false;
			survivalForeground.enabled = false;
			currentRenderer = complete;
			currentRenderer.enabled = true;
			foreground.enabled = false;
		}
	}
	
	public void SetNormal()
	{
		if( survival )
		{
			survivalComplete.enabled = false;
			currentRenderer = survivalForeground;
			currentRenderer.enabled = true;
			complete.enabled = false;
			foreground.enabled = false;
		}
		else
		{
			survivalComplete.enabled = false;
			survivalForeground.enabled = false;
			complete.enabled = false;
			currentRenderer = foreground;
			currentRenderer.enabled = true;
		}
	}
	
	AnimationCurve pulseCurve;
	AnimationCurve alphaCurve;
	float startPulseTime;
	
	/// <summary>
	/// A positive offset delays the start, so until then the curves are evaluated at negative time,
	/// which staggers pulses across several buttons.
	/// </summary>
	public void Pulse( AnimationCurve curve, AnimationCurve acurve, float offset )
	{
		pulseCurve = curve;
		alphaCurve = acurve;
		startPulseTime = NetworkManager.time + offset;
		SetScaleFromCurve();
		SetAlphaFromCurve();
	}
	
	void SetScaleFromCurve()
	{
		float t = pulseCurve.Evaluate( NetworkManager.time - startPulseTime );
		// Past the curve's last key time, a highlighted node scales by 1 + 0.25·sin(3·t2), which
		// swings between 0.75 and 1.25 of baseScale about every 2.09 seconds.
		if( highlighted && NetworkManager.time - startPulseTime > pulseCurve.keys[pulseCurve.length-1].time && highlighted ) {
			float t2 = NetworkManager.time - (startPulseTime+pulseCurve.keys[pulseCurve.length-1].time);
			t = 1f + .25f * Mathf.Sin(t2*3);
		}
		transform.localScale = t * baseScale;
	}
	
	void SetAlphaFromCurve()
	{
		Color c = currentRenderer.material.GetColor("_TintColor");
		c.a = alphaCurve.Evaluate(NetworkManager.time-startPulseTime);
		currentRenderer.material.SetColor("_TintColor", c );
	}
	
	Camera cam;
	public void Update()
	{
		if( pulseCurve!=null )
		{
			SetScaleFromCurve();
		}
		else if( highlighted )
		{
			// This is the same bob as after a pulse, but driven by absolute time because no pulse
			// curve has been set.
			transform.localScale = (1f + .25f * Mathf.Sin(NetworkManager.time*3)) * baseScale;
		}
		else
		{
			transform.localScale = baseScale;
		}
		
		if( alphaCurve!=null ) SetAlphaFromCurve();
		
		// The camera is looked up lazily and only once; the button only billboards while the
		// renderer is on screen.
		if( currentRenderer.isVisible )
		{
			if( !cam ) cam = Camera.main;
			transform.LookAt(cam.transform);
		}
	}
}
