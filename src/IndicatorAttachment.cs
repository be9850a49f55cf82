/*
 * Enlarges an object while it has bliss boost or is the player's closest interactable, easing each
 * effect in and out along IndicatorManager curves. The boost comes from a Damageable on the same
 * object, or else from a Plant. DoBliss runs from Awake and from each LateUpdate, and scaling is
 * skipped once Awake has found a Gate.
 */
using UnityEngine;

public class IndicatorAttachment : MonoBehaviour {
	Damageable damageable;
	Plant plant;
	Field field;
	public Transform blissIndicationAnchor;
	float lastScale = 1;
	Vector3 initialScale;
	bool dontScale;
	
	void Awake () {
		damageable = GetComponent<Damageable>();
		plant = GetComponent<Plant>();
		
		initialScale = transform.localScale;
		
		if (!blissIndicationAnchor) {
			blissIndicationAnchor = transform;
		}
		
		if (damageable || plant) {
			DoBliss();
		}
		
		dontScale = GetComponent<Gate>() != null;
	}
	
	int bliss;
	bool negative;
	int oldBliss;
	bool oldClosest;
	bool closest;
	AnimationCurve blissCurve;
	AnimationCurve closeCurve;
	float initialBlissT;
	float initialClosestT;
	float targetBlissScale;
	float targetCloseScale;
	void DoBliss () {
		// Negative-boost objects clamp bliss to at most 0, so for them only -1 and 0 drive the
		// scale.
		bliss = damageable ? damageable.boostAmount : plant.boostAmount;
		negative = false;
		if (damageable ? damageable.negativeBoost : plant.negativeBoost) {
			bliss = Mathf.Min(bliss, 0);
			negative = true;
		}
		
		if (!dontScale) {
			// determine whether to scale or not
			if (blissCurve == null) {
				blissCurve = IndicatorManager.instance.blissScaleCurveIncrease;
			}
			if (closeCurve == null) {
				closeCurve = IndicatorManager.instance.closestScaleCurveIncrease;
			}
			
			// While an effect is animating, its added scale is its curve sampled at
			// elapsed/duration; afterwards it is its target, 0 or 1. Either way it is multiplied
			// by the manager's add scale. Example: with a duration of 0.5 s, 0.25 s elapsed
			// samples the curve at 0.5.
			float blid = 1, cd = 1;
			
			if (NetworkManager.time - initialBlissT < IndicatorManager.instance.blissScaleDuration) {
				blid = IndicatorManager.instance.blissAddScale * blissCurve.Evaluate((NetworkManager.time - initialBlissT) / IndicatorManager.instance.blissScaleDuration);
			} else {
				blid = IndicatorManager.instance.blissAddScale * targetBlissScale;
			}
			
			if (NetworkManager.time - initialClosestT < IndicatorManager.instance.closestScaleDuration) {
				cd = IndicatorManager.instance.closeAddScale * closeCurve.Evaluate((NetworkManager.time - initialClosestT) / IndicatorManager.instance.closestScaleDuration);
			} else {
				cd = IndicatorManager.instance.closeAddScale * targetCloseScale;
			}
			
			closest = false;
			if (Interaction.instance.closestInteractableTransform) {
				if (Interaction.instance.closestInteractableTransform == transform || Interaction.instance.closestInteractableTransform.IsChildOf(transform)) {
					closest = true;
				}
			}

			// A change in closest state restarts that effect's timer with the increase or decrease
			// curve.
			if (oldClosest != closest) {
				initialClosestT = NetworkManager.time;
				if (closest) {
					closeCurve = IndicatorManager.instance.closestScaleCurveIncrease;
					targetCloseScale = 1;
				} else {
					closeCurve = IndicatorManager.instance.closestScaleCurveDecrease;
					targetCloseScale = 0;
				}
				oldClosest = closest;
			}

			// Only reaching ±1, or falling to 0 from the matching ±1, restarts the bliss
			// animation; other values such as 2 just update oldBliss.
			if (oldBliss != bliss) {
				if (negative) {
					if (bliss == -1) {
						initialBlissT = NetworkManager.time;
						blissCurve = IndicatorManager.instance.blissScaleCurveIncrease;
						targetBlissScale = 1;
					} else if (bliss == 0 && oldBliss == -1) {
						initialBlissT = NetworkManager.time;
						blissCurve = IndicatorManager.instance.blissScaleCurveDecrease;
						targetBlissScale = 0;
					}
				} else {
					if (bliss == 0 && oldBliss == 1) {
						initialBlissT = NetworkManager.time;
						blissCurve = IndicatorManager.instance.blissScaleCurveDecrease;
						targetBlissScale = 0;
					} else if (bliss == 1) {
						initialBlissT = NetworkManager.time;
						blissCurve = IndicatorManager.instance.blissScaleCurveIncrease;
						targetBlissScale = 1;
					}
				}

				oldBliss = bliss;
			}
			
			// The two additions stack on the original scale: with closeAddScale 0.2 fully in and
			// no bliss, the scale is initialScale × 1.2. The transform is written only when the
			// sum changes.
			float finalScale = cd + blid;
			
			if (finalScale != lastScale) {
				lastScale = finalScale;
				transform.localScale = initialScale * (1 + finalScale);
			}
		}
	}
	
	
	void LateUpdate () {
		if (!Application.isPlaying) {
			return;
		}
		
		if (damageable || plant) {
			DoBliss();
		}
	}
}
