/*
 * Commands an attack on this object's Stats one frame after XOnMouseDown, and shows the attack
 * cursor while the mouse is over its rigidbody.
 */
using System.Collections;
using UnityEngine;

public class LockAttackCommand : MonoBehaviour
{

    public void XOnMouseDown()
    {
        StartCoroutine(LockAttack());
    }

    IEnumerator LockAttack()
    {
        yield return null;
        Interaction.instance.CommandAttack(GetComponent<Stats>());
    }
    public void Update()
    {
        if (Interaction.instance.mouseOverTarget == rigidbody)
        {
            CustomCursor.instance.mode = CustomCursor.CustomCursorMode.ATTACK;
        }


    }

}
