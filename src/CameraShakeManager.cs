/*
 * Turns game events into camera shake amounts and passes them to the ExplosionShake on the orbit
 * camera. Deaths and explosion damage go through Explosion, which returns early when screenshake
 * is disabled or the level has ended, and applies shake only when a local player exists. Charged
 * weapons go through ChargeShake, which does not make those checks. Both paths scale the amount by
 * distance to the player and by camera zoom.
 */
using UnityEngine;

public class CameraShakeManager : MonoBehaviour
{
    private MouseOrbitAndZoomCamera zoom;

    public static CameraShakeManager instance;

    [Comment("Multiply monster maxhp by this to get the shake value when it dies.")]
    public float healthToShake = 0.02f;

    [Comment("Multiply damage from an explosion by this to get the shake value")]
    public float damageToShake = 0.02f;

    [Comment("Multiply damage from a charging weapon to get the shake value")]
    public float chargeDamageToShake = 0.02f;

    [Comment("Weapon release multiplier - for laser/wave shakes. Multiply the amount of shake from the weapon by this on release.")]
    public float releaseShakeMultiplier = 2f;

    [Comment("Multiplies the shake by the distance to the player.")]
    public AnimationCurve distanceToShakeMultiplier = AnimationCurve.Linear(1, 1f, 5f, 0f);

    [Comment("Multiplies the shake by the normalized zoom.")]
    public AnimationCurve cameraZoomMultiplier = AnimationCurve.Linear(0f, 2f, 1f, 0.7f);

    ExplosionShake shake;

    /// <summary>
    /// MouseOrbitAndZoomCamera.instance must already be set here, because its ExplosionShake is
    /// fetched only once.
    /// </summary>
    void Awake()
    {
        instance = this;
        zoom = MouseOrbitAndZoomCamera.instance;
        shake = zoom.GetComponent<ExplosionShake>();
    }

    public void DeathShake(float health, Vector3 origin)
    {
        // For example, a health of 500 times the default 0.02 gives 10 before distance and zoom
        // scaling.
        Explosion(health * healthToShake, origin);
    }

    public void DamageShake(float dam, Vector3 origin)
    {
        Explosion(dam * damageToShake, origin);
    }

    void Explosion(float amount, Vector3 origin)
    {
        if (GameGUIManager.instance.disableScreenshake)
        {
            return;
        }

        if (Level.instance.Ended())
        {
            return;
        }

        if (Player.me)
        {
            var dist = (Player.me.transform.position - origin).magnitude;
            // With the default curve, 1 unit away keeps the full amount, 3 units halves it, and 5
            // units gives zero.
            amount *= distanceToShakeMultiplier.Evaluate(dist);
            var camController = MouseOrbitAndZoomCamera.instance;
            if (camController)
            {
                // Zoom is normalised to 0 at minDistance and 1 at maxDistance. The default curve
                // doubles shake when fully zoomed in and gives 0.7 when fully zoomed out; halfway
                // gives 1.35.
                amount *= cameraZoomMultiplier.Evaluate((camController.distance - camController.minDistance) / (camController.maxDistance - camController.minDistance));
            }
            if (shake)
            {
                shake.Shake(amount, origin);
            }
        }

    }

    public void ChargeShake(float damage, bool release, Vector3 origin)
    {
        float amount = damage * chargeDamageToShake;
        var dist = ((origin - Player.me.transform.position)).magnitude;
        amount *= distanceToShakeMultiplier.Evaluate(dist);
        var camController = MouseOrbitAndZoomCamera.instance;
        if (camController)
        {
            amount *= cameraZoomMultiplier.Evaluate((camController.distance - camController.minDistance) / (camController.maxDistance - camController.minDistance));
        }
        // Release multiplies the amount after distance and zoom scaling, so 0.1 becomes 0.2 with
        // the default multiplier of 2.
        if (release)
        {
            amount *= releaseShakeMultiplier;
        }
        if (shake)
        {
            shake.Shake(amount, origin);
        }
    }
}
