/*
 * A shop button that switches among purchased, locked, unknown, expensive and normal looks by
 * toggling overlay renderers and tinting the foreground, cost text and name text. Each Set method
 * resets the state flags and switches off the overlays it doesn't use, so the last call decides
 * the look. While the button is expensive and visible, Update scales the expensive overlay along
 * the curve passed to Pulse, relative to the scale captured in Awake.
 */
using UnityEngine;

public class PurchaseButton : MechanicalButton {
	public Renderer background;
	public Renderer foreground;
	public Renderer unknownGeom;
	public Renderer expensiveGeom;
	public Renderer purchasedGeom;
	public Renderer lockedGeom;

	public TextMesh nameMesh;
	public TextMesh costMesh;

	private Renderer currentRenderer;

	private Vector3 baseScale;
	
	public Color locked;
	public Color expensiveColour;
	public Color unknownColour;
	public Color normal;
	public Color bg;
	public Texture2D icon;

	bool _expensive;
	bool _unknown;

	public Camera faceCamera;

	Camera cam;
	
	void Awake(){
		// Awake records the foreground's starting tint as the normal colour, which SetNormal and
		// SetPurchased restore.
		normal = foreground.renderer.material.GetColor("_TintColor");
		
		if (Application.isPlaying){
			// The icon texture and base scale are taken only in play mode.
			foreground.renderer.material.mainTexture = icon;
			if (expensiveGeom){
				baseScale = expensiveGeom.transform.localScale;
			}
		}
		
		if (unknownGeom){
			unknownGeom.enabled = false;
		}
		
		currentRenderer = foreground;
		
		if (background){
			background.material.SetColor("_TintColor", bg);
		}
	}
	
	public void SetPurchased(){
		// Clearing the curve stops any pulse; SetExpensive and SetNormal keep it.
		pulseCurve = null;
		_unknown = false;
		_expensive = false;
		currentRenderer = foreground;
		currentRenderer.enabled = true;
		if (background){
			background.enabled = false;
		}
		if (unknownGeom){
			unknownGeom.enabled = false;
		}
		if (expensiveGeom){
			expensiveGeom.enabled = false;
		}
		if (purchasedGeom){
			purchasedGeom.enabled = true;
		}
		if (lockedGeom){
			lockedGeom.enabled = false;
		}
		if (costMesh){
			costMesh.renderer.enabled = false;
		}
		if (nameMesh){
			// Purchased names use the locked colour, which dims them like locked items.
			nameMesh.renderer.material.color = locked;
		}
		foreground.renderer.material.SetColor("_TintColor", normal);
	}
	
	public void SetLocked(bool unknown){
		pulseCurve = null;
		_unknown = unknown;
		_expensive = false;
		if (background){
			background.enabled = false;
		}
		// The unknown look needs unknownGeom; without it the button falls back to the plain locked
		// look.
		if (unknown && unknownGeom){
			background.enabled = false;
			unknownGeom.enabled = true;
			lockedGeom.enabled = false;
            foreground.material.SetColor("_TintColor", unknownColour);
            if (costMesh)
            {
				costMesh.renderer.material.color = unknownColour;
			}
			if (nameMesh){
				nameMesh.renderer.material.color = unknownColour;
			}
		}	else {
			currentRenderer = foreground;
			currentRenderer.enabled = true;
			if (unknownGeom){
				unknownGeom.enabled = false;
			}
			if (lockedGeom){
				lockedGeom.enabled = true;
			}
            foreground.material.SetColor("_TintColor", locked);
            if (costMesh)
            {
				costMesh.renderer.material.color = locked;
			}
			if (nameMesh){
				nameMesh.renderer.material.color = locked;
			}
		}
		if (purchasedGeom){
			purchasedGeom.enabled = false;
		}
		if (expensiveGeom){
			expensiveGeom.enabled = false;
		}
		
		if (background){
			background.material.SetColor("_TintColor", bg);
		}
		if (costMesh){
			costMesh.renderer.enabled = true;
		}
	}
	
	public void SetExpensive(){
		_unknown = false;
		_expensive = true;
		currentRenderer = foreground;
		currentRenderer.enabled = true;
		if (background){
			background.enabled = false;
		}
		if (unknownGeom){
			unknownGeom.enabled = false;
		}
		if (expensiveGeom){
			expensiveGeom.enabled = true;
		}
		if (purchasedGeom){
			purchasedGeom.enabled = false;
		}
		if (lockedGeom){
			lockedGeom.enabled = false;
		}
		// Expensive items keep the locked tint on the icon; only the text takes expensiveColour.
		foreground.material.SetColor("_TintColor", locked);
        if (costMesh)
        {
			costMesh.renderer.material.color = expensiveColour;
		}
		if (nameMesh){
			nameMesh.renderer.material.color = expensiveColour;
		}
		if (costMesh){
			costMesh.renderer.enabled = true;
		}
	}
	
	public void SetNormal(){
		_unknown = false;
		_expensive = false;
		currentRenderer = foreground;
		currentRenderer.enabled = true;
		if (background){
			background.enabled = false;
		}
		if (unknownGeom){
			unknownGeom.enabled = false;
		}
		if (expensiveGeom){
			expensiveGeom.enabled = false;
		}
		if (purchasedGeom){
			purchasedGeom.enabled = false;
		}
		if (lockedGeom){
			lockedGeom.enabled = false;
		}
		foreground.material.SetColor("_TintColor", normal);
		if (background){
			background.material.SetColor("_TintColor", bg);
		}
		if (costMesh){
			costMesh.renderer.material.color = normal;
		}
		if (nameMesh){
			nameMesh.renderer.material.color = normal;
		}
		if (costMesh){
			costMesh.renderer.enabled = true;
		}
	}
	
	public bool IsExpensive(){
		return _expensive;
	}
	
	public bool IsUnknown(){
		return _unknown;
	}
	
	public void SetBackgroundColor(Color c){
		// Only stores the colour; it is applied on the next Awake, SetLocked or SetNormal.
		bg = c;
	}
	
	public void SetIcon(Texture2D icon){
		// Only stores the texture; Awake assigns it to the material.
		this.icon = icon;
	}

	public void Update(){
		if (Application.isPlaying == false){
			return;
		}

		SetScaleFromCurve();
	}

	AnimationCurve pulseCurve;
	float startPulseTime;

	public void Pulse(AnimationCurve curve){
		pulseCurve = curve;
		// Real time is used, so the pulse keeps running even when the game's time scale is zero.
		startPulseTime = Time.realtimeSinceStartup;
        SetScaleFromCurve();
	}

    void SetScaleFromCurve()
    {
        // Scaling runs only for a visible expensive button; otherwise the overlay keeps its last
        // scale.
        if (currentRenderer && currentRenderer.isVisible && expensiveGeom && _expensive)
        {
            if (pulseCurve != null)
            {
                // Curve time is seconds since Pulse; a value of 1.2 makes the overlay 20% larger
                // than its base scale.
                float scale = pulseCurve.Evaluate(Time.realtimeSinceStartup - startPulseTime);
                expensiveGeom.transform.localScale = scale * baseScale;
            }
            else
            {
                expensiveGeom.transform.localScale = baseScale;
            }
        }
    }
}
