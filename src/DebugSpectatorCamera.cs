/*
 * Declares the inspector settings and private state of a spectator camera: move, pan, tilt, focus
 * and time-scale speeds, dampening and smoothing factors, a lock layer mask and capsule cast
 * radius. Start and LateUpdate are its Unity hooks.
 */
using UnityEngine;

public class DebugSpectatorCamera : MonoBehaviour {

    public Vector3 follow;
    public bool following = false;
    
    MouseOrbitAndZoomCamera zoom;
    Camera cam;
    private DepthOfFieldScatter dofScatter;
	
	private bool freeCamera = false;
	private bool lockTarget = false;
	private Transform lockTransform = null;
	private Transform oldFocus = null;
	
	private Vector3 lastLockPosition;
	
	public float panSpeed = 90f;
	public float tiltSpeed = 90f;
	
	public float verticalSpeed = 5f;
	public float horizontalSpeed = 5f;
	public float focusSpeed = 90;
	public float timeScaleSpeed = 5f;
	
	/// <summary>
	/// Range keeps both dampening values between 0 and 0.999, so they stay below 1.
	/// </summary>
	[Range(0, 0.999f)]
	public float mouseDampening = 0;
	[Range(0, 0.999f)]
	public float movementDampening = 0;
	
	public float smoothing = 5;
	public float angleSmoothing = 5;
	
	float rot = 0;
	float rot2 = 0;
	float ymove = 0;
	float xmove = 0;
	float zmove = 0;
	float lastRealtime = 0;
	
	public LayerMask lockMask;
	
	public float lockCapsuleCastRadius = 0.1f;
	
	private Vector3 targetPosition;
	
	private bool useDof;
	
	private Vector3 euler;
	
	private bool freezePosition;

	void Start () 
	{
	}
	
	void LateUpdate ()
	{
	}
}
