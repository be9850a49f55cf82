using UnityEngine;
using System;

/// <summary>
/// The lines a unit says: alerts, boosts, pickup, placement and repair sounds, and the
/// complaints it makes as its health falls. Stats and TurretAI pick a random clip from each list
/// and play it on their voice AudioSource.
/// </summary>
public class VoicePack : MonoBehaviour
{
	public AudioClip[] alertSounds = new AudioClip[0];
	public AudioClip[] boostSounds = new AudioClip[0];
	public AudioClip[] pickupSounds = new AudioClip[0];
	public AudioClip[] placementSounds = new AudioClip[0];
	public AudioClip[] repairSounds = new AudioClip[0];

	// Seconds before the same complaint may be said again.
	public float minimumComplainDelay = 10f;

	public DamageComplaint[] damageComplaints = new DamageComplaint[0];

	/// <summary>
	/// Said once health drops below healthPercentage (0 to 100). Sorting puts the lowest threshold
	/// first, so Stats.ComplainAboutDamage takes the first threshold above the current health.
	/// volume and minDistance scale the voice source's defaults; 0 keeps the defaults.
	/// </summary>
	[Serializable]
	public class DamageComplaint : IComparable<DamageComplaint>
	{
		public float healthPercentage = 50f;
		public AudioClip[] sounds = new AudioClip[0];
		public float volume = 0f;
		public float minDistance = 0f;

		internal float lastTriggered = 0f;

		public int CompareTo(DamageComplaint other)
		{
			if (other == null)
				return 1;
			return healthPercentage.CompareTo(other.healthPercentage);
		}
	}
}
