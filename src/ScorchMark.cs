/*
 * Places a ground mark. At start and on each revive from recycling it registers with
 * IndicatorManager, drops onto the GROUND layer and reports a spawn if it has Stats. Goop marks
 * emit a butterfly when recycled. Consume removes the mark only when
 * scorchMarkGoesAwayWhenScorePickedUp is set.
 */
using UnityEngine;

public class ScorchMark : MonoBehaviour {

	LayerMask layerGround;

	void Start () {
		// A bit mask for the single GROUND layer.
		layerGround = 1 << LayerMask.NameToLayer("GROUND");
		IndicatorManager.instance.AddScorchMark(gameObject, isGoop);
		MoveToGround();
	}

    private void OnReviveRecycled() {
        IndicatorManager.instance.AddScorchMark(gameObject, isGoop);
        MoveToGround();
    }

    public bool isGoop = false;
    private void OnRecycling() {
        if (isGoop)
            IndicatorManager.instance.EmitButterFly(transform.position);
    }

    void MoveToGround () {
		// Casts 10 units down from 1 unit above the mark, so it finds ground from 1 unit above to
		// 9 units below. On a miss the position stays as it is. On a hit the mark sits 0.025 above
		// the surface, aligned to its normal.
		var ray = new Ray(transform.position + Vector3.up, -Vector3.up);
		RaycastHit hit;
		hit = new RaycastHit();
		if (Physics.Raycast(ray, out hit, 10f, layerGround)) {
			transform.position = hit.point + Vector3.up * 0.025f;
			transform.rotation = Quaternion.LookRotation(transform.forward, hit.normal);
		}
		Stats stats = GetComponent<Stats>();
		if (stats) {
			GameEventManager.instance.OnSpawn(stats);
		}
	}

	public bool scorchMarkGoesAwayWhenScorePickedUp = false;
	Vector3[] initialLocalPositions;
    public void Consume() {
        if (scorchMarkGoesAwayWhenScorePickedUp) {
            RecycleManager.instance.Recycle(gameObject);
        }
    }

}
