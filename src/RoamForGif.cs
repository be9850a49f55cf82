/*
 * Plays an animation on an object that wanders while the game GUI is hidden. Outside superRandom
 * mode it switches between walking forward and timed turns. Once within 2*speed of its target, it
 * picks a random point around the tether and rotates toward it before walking on. superRandom mode
 * steers toward random points near the world origin, as Roam does.
 */
using UnityEngine;

public class RoamForGif : MonoBehaviour {

	public float speed = 2f;
	public float rotationSpeed;
	public float radius = 10f;
    public bool superRandom = false;
	private Vector3 direction;
	private bool turning = false;
	public Animation anim;

	public string animName = "run";
	private float turnStart;

	public Transform tether;
	private Quaternion targetRot;
	private Quaternion startRot;
    private Vector3 targetPos;
	private float angleChange;
	private float turningDuration;

	void Start () {
		if (anim) anim.Play(animName);
        // The start target is the current position, so the first update picks a wander point at
        // once.
        targetPos = transform.position;
		GameGUIManager.instance.hideGUI = true;
	}
	
	void Update () {
        if (superRandom) {
            if (NetworkManager.time > turnStart + rotationSpeed) {
                turnStart = NetworkManager.time;
                targetPos = UnityEngine.Random.insideUnitSphere * speed * 5.0f;

            }
            var lookAhead = Vector3.MoveTowards(transform.position, targetPos, 0.1f);
            transform.LookAt(lookAhead);
            transform.Translate((targetPos - transform.position).normalized * speed * Time.deltaTime);

        } else if (turning) {
			// Turn progress is elapsed time * rotationSpeed * 360 / angleChange. For example,
			// rotationSpeed 0.5 and a 90-degree change give progress of 2 per second, so the turn
			// ends after 0.5 s.
			var t = (NetworkManager.time - turnStart) * rotationSpeed * 360f / angleChange;
			if (t >= turningDuration) {
				turning = false;
				transform.rotation = targetRot;
				if (anim) anim.CrossFade(animName);
			}
			else {
				transform.rotation = Quaternion.Lerp(startRot, targetRot, t);
			}
		}
		else if ((targetPos - transform.position).magnitude < speed * 2f) {

			targetPos = tether.position + UnityEngine.Random.value * radius * McTools.OnUnitCircle();
			var rot = targetPos-transform.position;
			rot.y = 0f;
			if (rot.magnitude > 0.01f) {
				targetRot = Quaternion.LookRotation(rot, Vector3.up);
			}
			turning = true;
			// The int overload of Random.Range excludes its upper bound, so this is always 1.
			turningDuration = UnityEngine.Random.Range(1, 2);
			turnStart = NetworkManager.time;
			startRot = transform.rotation;
			angleChange = Quaternion.Angle(startRot, targetRot);

			if (anim) anim.CrossFade(animName);
		}
		else {
			transform.position = transform.position + transform.forward * speed * Time.deltaTime;
		}
	}

}
