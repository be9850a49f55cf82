/*
 * Each LateUpdate, reads the sibling Weapon's reload progress and sets the local position and
 * rotation of every configured moving part from six curves evaluated at that progress, so the
 * parts follow the cooldown.
 */
using UnityEngine;

public class WeaponReloadAnimationController : MonoBehaviour {
	
	Weapon weapon;
	
	[System.Serializable]
	public class LoaderAnimation {
		public Transform movingPart;
		/// <summary>
		/// Curves are flat at zero from 0 to 1 by default; once the cooldown is over, progress
		/// passes 1 and the curves are evaluated beyond their last key.
		/// </summary>
		public AnimationCurve translationX = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 0) );
		public AnimationCurve translationY = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 0) );
		public AnimationCurve translationZ = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 0) );
		public AnimationCurve rotationX = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 0) );
		public AnimationCurve rotationY = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 0) );
		public AnimationCurve rotationZ = new AnimationCurve( new Keyframe(0, 0), new Keyframe(1, 0) );
	}
	
	Vector3 startPos;
	Quaternion startRot;
	
	public LoaderAnimation[] animations;

	void Awake() {
		weapon = GetComponent<Weapon>();
	}
	
	void LateUpdate() {
		float p = weapon.GetReloadProgress();
		for (int i = 0; i < animations.Length; ++i) {
			animations[i].movingPart.localPosition = new Vector3( animations[i].translationX.Evaluate( p ), animations[i].translationY.Evaluate( p ), animations[i].translationZ.Evaluate( p ) );
			// Rotation curves give Euler angles in degrees, and the evaluated values replace the
			// part's pose rather than adding to it.
			animations[i].movingPart.localRotation = Quaternion.Euler( new Vector3( animations[i].rotationX.Evaluate( p ), animations[i].rotationY.Evaluate( p ), animations[i].rotationZ.Evaluate( p ) ) ) ;
		}
	}
	
}
