/*
 * Turns damage particle systems on or off from one broken flag each time the object is enabled.
 * ParticleDamageSystem groups a system with per-instance settings and a health threshold, and
 * ParticleDamageFX sets emission on every entry to match isBroken.
 */
using UnityEngine;

[System.Serializable]
public class ParticleDamageSystem {
    public ParticleSystem system;

    // Particle settings per instance
    internal float damageParticleLifetime;
    internal float damageParticleSize;
    /// <summary>
    /// These fields are internal, so the inspector does not show or save them, and the rate starts
    /// at 40.
    /// </summary>
    internal float damageParticleRate = 40;

    // At what health will emissions occur? 1 = start/100% health, 0 = End/x% health
    public float threshold = 1;
}

public class ParticleDamageFX : MonoBehaviour
{
    public ParticleDamageSystem[] damageParticles;

    public bool isBroken = false;

    void OnEnable() {
        foreach ( ParticleDamageSystem particles in damageParticles) {
            // A missing entry or system is logged and skipped instead of stopping the loop.
            if (particles == null || particles.system == null)
            {
                Debug.LogWarning(name + " had a null particle system: " +  particles);
                continue;
            }

            // Emission follows isBroken only when enabled; changing isBroken later has no effect
            // until the next enable.
            particles.system.enableEmission = isBroken;
        }
    }
}
