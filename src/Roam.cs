/*
 * Moves an object on its own in one of two modes. In superRandom mode it steers toward a random
 * point near the world origin and picks a new one every rotationSpeed seconds. Otherwise it heads
 * for wherever the mouse ray hits the touchMoveMask layers, turning before it walks. After idle
 * time or unchanged input it grows bored and wanders to random points around the tether.
 */
using UnityEngine;

public class Roam : MonoBehaviour {

	public float speed = 2f;
	public float rotationSpeed = 0.5f;
	public float radius = 10f;
    public bool superRandom = false;
	private Vector3 direction;
	public Animation anim;
	private float turnStart;

	public Transform tether;
	private Quaternion targetRot;
    private Vector3 targetPos;

	public float boredomTimeout = 2f;
	private bool bored = false;
	private float atDestination = 0f;

	void Start () {
		if (anim) anim.Play("walk");
		// A target 0.1 ahead sets a starting heading without moving far.
		RoamTo(transform.position + transform.forward * 0.1f);
	}
	
	void Update () {
		if (superRandom) {
            if (NetworkManager.time > turnStart + rotationSpeed) {
                turnStart = NetworkManager.time;
                // The point is relative to the world origin, not the object. With speed 2 it lies
                // within 10 units of the origin.
                targetPos = UnityEngine.Random.insideUnitSphere * speed * 5.0f;

            }
            var lookAhead = Vector3.MoveTowards(transform.position, targetPos, 0.1f);
            transform.LookAt(lookAhead);
            transform.Translate((targetPos - transform.position).normalized * speed * Time.deltaTime);

        } else {
            // Mouse positions inside a 100-pixel-wide vertical strip at the screen's center are
            // ignored by reusing the previous position. The y flip converts to the top-down
            // coordinates the rect test uses.
            var mousePos = (Vector2)XInput.mousePosition;
		    var excludeRect = new Rect(Screen.width / 2 - 50, 0, 100, Screen.height);
		    var mp2 = mousePos;
		    mp2.y = Screen.height - mp2.y;

		    if (excludeRect.Contains(mp2)) {
			    mousePos = lastMousePos;
		    }
    	    // A move with a squared length over 0.1 (about 0.32 pixels) counts as new input. The
    	    // position is recorded even when the raycast misses.
    	    if ((mousePos - lastMousePos).sqrMagnitude > 0.1f) {
			    RaycastHit hit;
			    if (Physics.Raycast(Camera.main.ScreenPointToRay(mousePos), out hit, 100f, Interaction.instance.touchMoveMask)) {
				    var target = hit.point;
                    targetSame = 0f;
    			    RoamTo(target);
				    atDestination = 0f;
				    bored = false;
			    }
			    lastMousePos = mousePos;
		    }
		    else {
                // After 10 seconds without mouse movement the object becomes bored and starts to
                // wander.
                targetSame += Time.deltaTime;
                if (targetSame > 10f) {
				    bored = true;
			    }
		    }

		    // Above 45 degrees it only turns. Between 1 and 45 degrees it turns while the walk and
		    // idle logic also runs. The lerp fraction is deltaTime * rotationSpeed / angle, so
		    // larger angles turn by a smaller fraction each frame.
		    var angle = Quaternion.Angle(transform.rotation, targetRot);
		    if (angle > 45f) {
			    transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, Time.deltaTime * rotationSpeed / angle);
		    }
		    else {
			    if (angle > 1f) {
				    transform.rotation = Quaternion.Lerp(transform.rotation, targetRot, Time.deltaTime * rotationSpeed / angle);
			    }
			    // A bored object within 2*speed of its target picks a new point up to radius away
			    // from the tether.
			    if (bored && (targetPos - transform.position).magnitude < speed * 2f) {
				    RoamTo(tether.position + UnityEngine.Random.value * radius * McTools.OnUnitCircle());
			    }
			    else if ((targetPos - transform.position).sqrMagnitude > 1f) {
				    transform.position = transform.position + transform.forward * speed * Time.deltaTime;
				    atDestination = 0f;
			    }
			    else {
				    if (anim) anim.CrossFade("idle");
				    atDestination += Time.deltaTime;
				    if (atDestination > boredomTimeout) {
					    bored = true;
				    }
			    }
		    }
        }
	}

    private float targetSame;
    private Vector2 lastMousePos;

    /// <summary>
    /// The heading changes only when the horizontal offset exceeds 0.01, so a target straight above
    /// or below keeps the previous heading.
    /// </summary>
    private void RoamTo (Vector3 pos) {
        targetPos = pos;
		var rot = targetPos-transform.position;
		rot.y = 0f;
		if (rot.magnitude > 0.01f) {
			targetRot = Quaternion.LookRotation(rot, Vector3.up);
		}
		turnStart = NetworkManager.time;
		if (anim) anim.CrossFade("walk");
	}
}
