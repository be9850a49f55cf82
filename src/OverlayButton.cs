/*
 * Drives an icon button through complete, locked, expensive and normal states. Each state picks
 * which of the foreground, background and unknown-geometry renderers are shown and what tint they
 * get. The flags set by these states are read back through IsExpensive and IsUnknown. Pulse scales
 * the button from a curve over real time, so time scaling has no effect on it. Scaling and turning
 * to face faceCamera, or the main camera when none is set, only happen while the active renderer
 * is visible.
 */
using UnityEngine;

public class OverlayButton : MechanicalButton
{
	public Renderer background;
	public Renderer foreground;
	public Renderer unknownGeom;
	private Renderer currentRenderer;
	private Vector3 baseScale;
	
	public Color locked;
	public Color expensive;
	public Color normal;
	public Color bg;
	
	public Texture2D icon;
	
	private bool _expensive;
	private bool _unknown;
	
	public Camera faceCamera;
	private Camera cam;
	
	
	void Awake()
	{
		// This overwrites any inspector value, so normal always starts as the foreground
		// material's tint.
		normal = foreground.renderer.material.GetColor("_TintColor");
		if (Application.isPlaying) {

			// The icon is applied only here, so a later SetIcon has no visible effect until Awake
			// runs again.
			foreground.renderer.material.mainTexture = icon;
		
			baseScale = transform.localScale;
		}

		
		if( unknownGeom )
			unknownGeom.enabled = false;
		
		currentRenderer = foreground;

		if( !cam )
		{
			cam = faceCamera;
			if( !cam ) cam = Camera.main;
		}

		if( cam )
			transform.LookAt(cam.transform);
		
		if( background )
			background.material.SetColor("_TintColor", bg );
	}
	
	/// <summary>
	/// Complete hides the background, clears both flags and any pulse, and restores the captured
	/// normal tint.
	/// </summary>
	public void SetComplete()
	{
		pulseCurve = null;
		_unknown = false;
		_expensive = false;
		currentRenderer = foreground;
		currentRenderer.enabled = true;
		if( background )
			background.enabled = false;
		if( unknownGeom )
			unknownGeom.enabled = false;
		foreground.renderer.material.SetColor("_TintColor", normal );
	}
	
	public void SetLocked( bool unknown )
	{
		pulseCurve = null;
		_unknown = unknown;
		_expensive = false;
		if( background )
			background.enabled = false;
		
		// The unknown look needs unknownGeom; without it the locked tint goes on the foreground
		// and IsUnknown still reports true.
		if( unknown && unknownGeom )
		{
			if( background )
				background.enabled = false;
			currentRenderer = unknownGeom;
			currentRenderer.enabled=true;
			unknownGeom.material.SetColor("_TintColor", locked );
			foreground.enabled = false;;
		}
		else
		{
			currentRenderer = foreground;
			currentRenderer.enabled = true;
			if( unknownGeom )
				unknownGeom.enabled = false;
			foreground.material.SetColor("_TintColor", locked );
		}
		
		if( background )
			background.material.SetColor("_TintColor", bg );
	}
	
	/// <summary>
	/// Unlike the other states, this keeps a running pulse and tints both the foreground and the
	/// background with the expensive colour.
	/// </summary>
	public void SetExpensive()
	{
		_unknown = false;
		_expensive = true;
		currentRenderer = foreground;
		currentRenderer.enabled = true;
		if( background )
			background.enabled = true;
		if( unknownGeom )
			unknownGeom.enabled = false;
		foreground.material.SetColor("_TintColor", expensive );
		if( background )
			background.material.SetColor("_TintColor", expensive );
	}
	
	public void SetNormal()
	{
		_unknown = false;
		_expensive = false;
		currentRenderer = foreground;
		currentRenderer.enabled = true;
		if( background )
			background.enabled = true;
		if( unknownGeom )
			unknownGeom.enabled = false;
	
		foreground.material.SetColor("_TintColor", normal );
		if( background )
			background.material.SetColor("_TintColor", bg );
	}
	
	public bool IsExpensive()
	{
		return _expensive;
	}
	
	public bool IsUnknown()
	{
		return _unknown;
	}
	
	/// <summary>
	/// This only stores the colour; it shows up the next time SetNormal or SetLocked applies bg.
	/// </summary>
	public void SetBackgroundColor( Color c )
	{
		bg = c;
	}
	
	public void SetIcon(Texture2D icon)
	{
		this.icon = icon;
	}

	public void Update()
	{
		if (!Application.isPlaying)
			return;

		SetScaleFromCurve();
	
		if( currentRenderer.isVisible )
		{
			if( !cam )
			{
				cam = faceCamera;
				if( !cam ) cam = Camera.main;
			}

			if( cam )
				transform.LookAt(cam.transform);
		}
	}
	
	AnimationCurve pulseCurve;
	float startPulseTime;
	
	public void Pulse( AnimationCurve curve )
	{
		pulseCurve = curve;
		// realtimeSinceStartup keeps pulsing while the game's time scale is zero.
		startPulseTime = Time.realtimeSinceStartup;
		SetScaleFromCurve();
	}
	
	void SetScaleFromCurve()
	{
		// Off-screen buttons skip scaling, so the last scale stays frozen until they are visible
		// again. After a pulse curve ends it keeps being evaluated, holding whatever the curve
		// gives past its end.
		if( currentRenderer && currentRenderer.isVisible )
		{
			if( pulseCurve!=null ) {
				float t = pulseCurve.Evaluate(Time.realtimeSinceStartup-startPulseTime);
				transform.localScale = t * baseScale;
			}
			else
			{
				transform.localScale = baseScale;
			}
		}
	}
}
