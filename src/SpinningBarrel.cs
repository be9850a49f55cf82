/*
 * Spins a barrel and drives a looping sound from laser firing: fireTime ramps between 0 and 1 at
 * one unit per second, is shaped by accelerationCurve, and scales rotation, pitch and volume.
 */
using UnityEngine;

public class SpinningBarrel : MonoBehaviour {

	float rotSpeed;
	
	public float maxRotSpeed = 720;
	public AudioSource rotationAudio;
	public float minPitch = 0.4f;
	public float maxPitch = 3.0f;
	public float minVolume = 0.25f;
	public float maxVolume = 1.0f;
	
	public LaserAttack laser;
	public GameObject spinMe;
	
	bool playing;
	
	public AnimationCurve accelerationCurve;
	float fireTime;
	
	void Update() {
		if (laser.IsFiring()) {
			fireTime = Mathf.Clamp(fireTime + Time.deltaTime, 0, 1);
		} else {
			fireTime = Mathf.Clamp(fireTime - Time.deltaTime, 0, 1);
		}
		rotSpeed = accelerationCurve.Evaluate(fireTime);
		// The playing flag keeps Play and Stop from being called every frame.
		if (rotSpeed > 0.001f) {	
			spinMe.transform.Rotate(Vector3.forward, rotSpeed * Time.deltaTime * maxRotSpeed);
			rotationAudio.pitch = minPitch + rotSpeed*(maxPitch-minPitch);
			rotationAudio.volume = minVolume + rotSpeed*(maxVolume-minVolume);
			if (!playing) {
				rotationAudio.Play();
				playing = true;
			}
		} else {
			if (playing) {
				rotationAudio.Stop();
				playing = false;
			}
		}
	}
}
