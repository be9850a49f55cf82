/*
 * Aims a turret each LateUpdate by turning pan and tilt pivots toward a look target. That point
 * comes from network player data for remotely controlled turrets, from the mouse or an assigned
 * collider or transform on the master or owning client, and otherwise from the turret's own target
 * collider. RotateGimbal converts the point into pan and tilt, can solve for a ballistic launch
 * angle, and clamps the result. TurnToAngles then steps the current angles toward those values.
 * SnapTo, NetworkLook and LookAt set the look target from outside, and aiming freezes while the
 * turret is being upgraded or picked up.
 */
using UnityEngine;

public class TurretGimbal : MonoBehaviour
{
	private Collider m_Target;
	private Transform m_TargetTransform;
	/// <summary>
	/// Set whenever a target is assigned. RotateGimbal consumes it to run a second aiming pass for
	/// parabolic fire.
	/// </summary>
	private bool newTarget = false;

	// used to determine where the gimbal should shoot
	public Transform turretBase;
	// store a copy of the pan and tilt pivots here so the player's turret can send data
	public Transform panPivot;
	public Transform tiltPivot;
	public Transform endOfBarrel;

	private float m_Pan;
	private float m_Tilt;
	public float m_PitchSpeed = 1;
	public float m_PanSpeed = 0.5f;

	public bool fireParabola = false;
	/// <summary>
	/// Replaced in Start by the ProjectileAttack speed when fireParabola is set. Used only by
	/// CalculateY.
	/// </summary>
	private float projectileSpeed = 10;
	public Transform testTransform;
	/// <summary>
	/// Angle differences left after the last step, written by TurnToAngles.
	/// </summary>
	public float panDistance;
	public float tiltDistance;
	/// <summary>
	/// The tilt limits apply to an offset from the tilt pivot's current local x angle. The pan
	/// limits apply only when limitPan is set.
	/// </summary>
	public float maxTilt = 360;
	public float minTilt = -360;
	public float minPan = -45;
	public float maxPan = 45;

	TurretAI turret;
	internal bool followMouse = false;
	public bool limitPan = false;
	internal Vector3 lookTarget;
	Weapon weapon;
	internal bool instantTurn;
	public float barrelLength = 0;
	private Quaternion targetRotation;

	/// <summary>
	/// Aims at a transform's position and clears any collider target. Unlike Target, it does not
	/// re-enable the component.
	/// </summary>
	public void TargetTransform(Transform t)
	{
		m_Target = null;
		m_TargetTransform = t;
		newTarget = true;
	}

	// assign a target to the gimbal for the turret to aim at
	public void Target(Collider c)
	{
		// Re-enables the component so that LateUpdate resumes aiming.
		enabled = true;
		m_Target = c;
		m_TargetTransform = null;
		newTarget = true;
	}

	void Awake()
	{
		turret = GetComponent<TurretAI>();
		lookTarget = transform.position + transform.forward;
		if (testTransform)
			TargetTransform(testTransform);
		turret = GetComponent<TurretAI>();

	}

	void Start()
	{
		weapon = GetComponent<Weapon>();
		if (fireParabola)
		{
			ProjectileAttack pa = (GetComponent<ProjectileAttack>() as ProjectileAttack);
			if (pa != null)
				projectileSpeed = pa.projectileSpeed;
		}
	}

	/// <summary>
	/// Height of a projectile relative to the launch point after travelling xDistance horizontally
	/// at fireAngle degrees: y = v·sinθ·t + g·t²/2, where t = x / (v·cosθ). For example, speed 10
	/// at 45° over 5 m gives t ≈ 0.707 s and y ≈ 5 − 2.45 ≈ 2.55 m with g = −9.81.
	/// </summary>
	private float CalculateY(float fireAngle, float xDistance)
	{
		float radAngle = fireAngle * Mathf.Deg2Rad;
		float sin = Mathf.Sin(radAngle);
		float cos = Mathf.Cos(radAngle);

		float Vsy = projectileSpeed * sin;
		float Vsx = projectileSpeed * cos;

		float y, gravity = Physics.gravity.y;
		float time = xDistance / Vsx;

		y = Vsy * time + (gravity * time * time) / 2f;

		return y;
	}

	void LateUpdate()
	{
		// While upgrading or being picked up the pivots stay where they are.
		if (turret && turret.upgrading)
			return;
		if (turret && turret.pickingUp)
			return;

		// Starting from the last look target means a branch that finds no target keeps the gimbal
		// aimed where it was.
		Vector3 targetPoint = lookTarget;

		// calculate aim target
		if (turret && turret.networkPlayerControlled)
		{
			// For a turret driven by a remote player the order is: the ground-attack point, the
			// turret's target collider, an active target transform, then the player's network
			// target point.
			if (weapon && weapon.turret.playerMounted)
			{
				if (weapon.turret.playerMounted.networkAttackingGround)
					targetPoint = weapon.turret.playerMounted.networkTargetPoint;
				else if (weapon.turret.targetCollider)
					targetPoint = weapon.turret.targetCollider.transform.position;
				else if (m_TargetTransform != null && m_TargetTransform.gameObject.activeInHierarchy)
					targetPoint = m_TargetTransform.position;
				else
					targetPoint = weapon.turret.playerMounted.networkTargetPoint;
			}
			else if (weapon && weapon.turret.playerDirectControl)
			{
				targetPoint = weapon.turret.playerDirectControl.networkTargetPoint;
			}
		}
		else if (NetworkManager.isMaster || (NetworkManager.connected && followMouse && weapon && weapon.turret && ((weapon.turret.playerMounted && weapon.turret.playerMounted.photonView.isMine) || (weapon.turret.playerDirectControl && weapon.turret.playerDirectControl.photonView.isMine))))
		{
			// Reached on the master, or on a connected client that owns the mounting or directly
			// controlling player while followMouse is set.
			if ((m_Target != null && m_Target.gameObject.activeInHierarchy) || followMouse)
			{
				if (followMouse)
				{
					if (Interaction.instance.targetCollider && Interaction.instance.targetCollider.gameObject)
					{
						// The hovered collider's layer bit is tested against the weapon's affect
						// mask and the inexact-targeting mask. A collider the weapon affects that
						// is outside the inexact mask is aimed at its transform position; anything
						// else is aimed at the exact ray hit point.
						int layer = 1 << Interaction.instance.targetCollider.gameObject.layer;
						LayerMask exactLayers = ObjectManager.instance.inexactTargettingMask;
						if (!Interaction.instance.attackGround && Interaction.instance.targetCollider != null && weapon != null && (layer & weapon.affect) != 0 && (layer & exactLayers) == 0)
							lookTarget = targetPoint = Interaction.instance.targetCollider.transform.position;
						else
							lookTarget = targetPoint = Interaction.instance.targetHit.point;
					}
					else
						lookTarget = targetPoint = Interaction.instance.targetHit.point;

					// Mouse aiming discards stored targets, so none of them is picked up again
					// once followMouse is turned off.
					m_Target = null;
					m_TargetTransform = null;
				}
				else
					targetPoint = m_Target.bounds.center;
			}
			else if (m_TargetTransform != null && m_TargetTransform.gameObject.activeInHierarchy)
				targetPoint = m_TargetTransform.position;
		}
		else
		{
			// In all other cases, an active target collider on the turret wins, followed by an
			// active target transform.
			if (weapon && weapon.turret && weapon.turret.targetCollider && weapon.turret.targetCollider.gameObject && weapon.turret.targetCollider.gameObject.activeInHierarchy)
				targetPoint = weapon.turret.targetCollider.transform.position;
			else if (m_TargetTransform != null && m_TargetTransform.gameObject.activeInHierarchy)
				targetPoint = m_TargetTransform.position;
		}
		lookTarget = targetPoint;
		RotateGimbal();
	}

	/// <summary>
	/// Aims fully in one call by forcing instantTurn for a single RotateGimbal pass, then restoring
	/// the previous setting.
	/// </summary>
	internal void SnapTo(Vector3 target)
	{
		var it = instantTurn;
		lookTarget = target;
		instantTurn = true;
		RotateGimbal();
		instantTurn = it;
	}

	/// <summary>
	/// Only stores the point. LateUpdate starts from it but can overwrite it in the branches that
	/// find a target.
	/// </summary>
	internal void NetworkLook(Vector3 target)
	{
		lookTarget = target;
	}

	float elevAngle;

	/// <summary>
	/// With fireParabola set and the target more than twice barrelLength away, this searches for a
	/// launch angle whose CalculateY height matches the target's relative height. It then swaps the
	/// target for a point in the same horizontal direction, raised from the pan pivot along that
	/// angle, so that an ordinary look-at produces the needed elevation.
	/// </summary>
	void RotateGimbal()
	{
		// lets be honest, if either of these is missing this thing ain't turnin' without 'em!
		if (!panPivot || !tiltPivot)
			return;

		Vector3 targetPoint = lookTarget;
		// will be used to hold the calculated tilt if we are firing a parabola
		float finalTilt = 0;
		bool artillery = false;
		// if we are firing a parabola.... this is cool- make sure we fire at the right angle
		if (fireParabola) {
			Vector3 offset = lookTarget - tiltPivot.position;
			float distance = offset.magnitude;
			// since we don't know how far away the base is if it's too close don't bother firing a parabola
			if (distance < barrelLength * 2f)
				finalTilt = 0;
			else {
				artillery = true;
				// Shortens the offset by barrelLength so the solve starts near the muzzle rather
				// than at the pivot. For example, a distance of 20 with barrelLength 2 is scaled
				// to 18.
				offset *= (distance - barrelLength) / distance;
				float height = offset.y;
				offset.y = 0;
				distance = offset.magnitude;
				// Seeded with the previous solution. Each round tries five step multipliers (−1.2,
				// −1/1.2, 0, 1/1.2, 1.2) on a step that starts at 1° and keeps the best one. The
				// step grows while one direction keeps improving and shrinks or reverses
				// otherwise. The search stops after 23 rounds, once the height error is 0.02 or
				// less, or when no candidate improves.
				float fireAngle = lastTiltOffset;
				int iterations = 23;
				float lastSin = fireAngle;
				float lastSinChange = Mathf.Abs(height - CalculateY(lastSin, distance));
				float sinChange = 1;
				float mul = 1.2f;
				float[] changes = { -mul, -1f / mul, 0, 1f / mul, mul };
				float best = 0.02f;
				while (iterations > 0 && lastSinChange > best) {
					iterations--;
					int best_change = -1;
					for (int i = 0; i < changes.Length; i++) {
						float newAngle = lastSin + sinChange * changes[i];
						float newSinChange = Mathf.Abs(height - CalculateY(newAngle, distance));
						if (newSinChange < lastSinChange) {
							best_change = i;
							lastSinChange = newSinChange;
						}
					}
					if (best_change == -1)
						break;
					if (changes[best_change] != 0) {
						lastSin += sinChange * changes[best_change];
						sinChange *= changes[best_change];
					}
				}
				finalTilt = lastSin;
			}
		}
		// Kept as the seed for the next search. It is reset to 0 whenever parabolic fire is off or
		// the target is too close.
		lastTiltOffset = finalTilt;
		if (artillery) {
			Debug.DrawLine(tiltPivot.position, targetPoint);

			// get a point on the ground that's level with the barrel (shoot there instead)
			Vector3 flatPoint = targetPoint - tiltPivot.position;
			flatPoint.y = 0;
			// Height equals horizontal distance times tan(angle). For example, 10 m at 30° gives
			// about 5.77 m above the pan pivot.
			flatPoint.y = flatPoint.magnitude * Mathf.Tan(finalTilt * Mathf.Deg2Rad);
			targetPoint = panPivot.position + flatPoint;
		}
		// Store this before messing with any futher calculations
		lastTargetPoint = targetPoint;

		Vector3 dir = targetPoint - panPivot.position;
		Vector3 dir2 = targetPoint - tiltPivot.position;

		Quaternion targetRotation;
		// Both rotations are computed in their pivot's parent space so the Euler angles can be
		// written straight into localRotation. A target almost exactly on a pivot leaves the
		// gimbal unchanged this frame.
		if (dir.sqrMagnitude > 0.001f) //Avoid strange flipping bug.
			targetRotation = Quaternion.Inverse(panPivot.parent.rotation) * Quaternion.LookRotation(dir, panPivot.up);
		else
			return;
		this.targetRotation = targetRotation;

		Quaternion targetRotation2;
		if (dir2.sqrMagnitude > 0.001f) //Avoid strange flipping bug.
			targetRotation2 = Quaternion.Inverse(tiltPivot.parent.rotation) * Quaternion.LookRotation(dir2, tiltPivot.forward);
		else
			return;

		float pan = targetRotation.eulerAngles.y;

		float tilt = targetRotation2.eulerAngles.x;

		// Tilt is clamped as an offset from the pivot's current local x angle and then converted
		// back.
		float localTilt = tilt - tiltPivot.transform.localEulerAngles.x;
		localTilt = McTools.WrapAngle(localTilt);
		if (localTilt > maxTilt)
			localTilt = maxTilt;
		if (localTilt < minTilt)
			localTilt = minTilt;
		tilt = localTilt + tiltPivot.transform.localEulerAngles.x;
		// With limitPan, a pan outside minPan..maxPan is replaced by whichever limit
		// McTools.ShortestTurn reports as closer.
		if (limitPan) {
			float prePan = McTools.WrapAngle(pan);
			while (prePan < minPan)
				prePan += 360;
			if (prePan > maxPan) { // too far outside, pick the closest edge
				if (Mathf.Abs(McTools.ShortestTurn(minPan, pan)) < Mathf.Abs(McTools.ShortestTurn(maxPan, pan)))
					pan = McTools.WrapAngle(minPan);
				else
					pan = McTools.WrapAngle(maxPan);
			}
		}
		TurnToAngles(pan, tilt);
		// After a new target, parabolic aiming runs a second pass at once, seeded with the fresh
		// lastTiltOffset. newTarget is cleared first, so this recursion adds only one extra call.
		if (newTarget && fireParabola) {
			newTarget = false;
			RotateGimbal();
		}
	}

	private float lastTiltOffset = 0;

	public void LookAt(Vector3 targetCoordinates)
	{
		lookTarget = targetCoordinates;
	}

	/// <summary>
	/// Moves the current angles toward the requested ones through McTools.ShortestTurn, with
	/// m_PanSpeed or m_PitchSpeed as the third argument, or 1000 when instantTurn is set. When pan
	/// and tilt share one pivot both go into a single rotation, and a pitch speed of 0 leaves tilt
	/// untouched.
	/// </summary>
	void TurnToAngles(float _pan, float _tilt)
	{
		_pan = McTools.WrapAngle(_pan);
		_tilt = McTools.WrapAngle(_tilt);

		m_Pan += McTools.ShortestTurn(m_Pan, _pan, instantTurn ? 1000f : m_PanSpeed);
		m_Pan = McTools.WrapAngle(m_Pan);
		m_Tilt += McTools.ShortestTurn(m_Tilt, _tilt, instantTurn ? 1000f : m_PitchSpeed);
		panDistance = Mathf.Abs(_pan - m_Pan);
		tiltDistance = Mathf.Abs(_tilt - m_Tilt);
		if (panPivot == tiltPivot && m_PitchSpeed != 0)
		{
			panPivot.localRotation = Quaternion.Euler(m_Tilt, m_Pan, 0);
		}
		else
		{
			panPivot.localRotation = Quaternion.Euler(0, m_Pan, 0);
			if (m_PitchSpeed != 0)
				tiltPivot.localRotation = Quaternion.Euler(m_Tilt, 0, 0);
		}
	}

	/// <summary>
	/// Draws a line from the barrel to the collider target's centre, or to lookTarget when there is
	/// none.
	/// </summary>
	void OnDrawGizmos()
	{
		if (m_Target)
		{
			Gizmos.color = Color.blue;
			if (endOfBarrel)
				Gizmos.DrawLine(endOfBarrel.position, m_Target.bounds.center);
		}
		else
		{
			Gizmos.color = Color.blue;
			if (endOfBarrel)
				Gizmos.DrawLine(endOfBarrel.position, lookTarget);
		}
	}

	private Vector3 lastTargetPoint;

	void OnDrawGizmosSelected()
	{
		if (fireParabola)
		{
			// Barrel direction
			Gizmos.color = Color.red;
			Gizmos.DrawRay(new Ray(endOfBarrel.position, endOfBarrel.transform.forward));
			// Target
			Gizmos.DrawWireSphere(lookTarget, 0.1f);
			// Tilt offset line
			Gizmos.DrawLine(tiltPivot.position, lastTargetPoint);
			// Offset point
			Gizmos.DrawLine(endOfBarrel.position, lastTargetPoint);
			Gizmos.DrawWireSphere(lastTargetPoint, 0.1f);
			Gizmos.color = Color.green;
		}
	}

	/// <summary>
	/// When the object is reused this clears its targets and flags a new target, so parabolic
	/// aiming solves again.
	/// </summary>
	void OnRecycling()
	{
		m_Target = null;
		m_TargetTransform = null;
		newTarget = true;
	}

}
