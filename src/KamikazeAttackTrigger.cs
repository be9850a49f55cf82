/*
 * Forwards solid colliders entering the sphere to KamikazeAttack.TriggerMe, ignoring triggers.
 */
using UnityEngine;

public class KamikazeAttackTrigger : MonoBehaviour
{
    public KamikazeAttack attack;
    public void OnTriggerEnter(Collider coll)
    {
        if (coll.isTrigger)
            return;

        attack.TriggerMe(coll);
    }
}
