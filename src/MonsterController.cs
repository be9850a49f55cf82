/*
 * Commands a group of AISoldier minions. Any minion parented to this object is unparented at
 * Awake. Target orders all of them to attack a collider or, when none is given, to go to a
 * position.
 */
using UnityEngine;
 
public class MonsterController : MonoBehaviour
{
    public AISoldier[] minions;
 
    void Awake()
    {
        for (int i = 0; i < minions.Length; i++)
        {
            if (minions[i].transform.parent == transform)
            {
                minions[i].transform.parent = null;
            }
        }
    }
 
    public void Target(Vector3 position, Collider col)
    {
        foreach (AISoldier s in minions)
        {
            if (col)
            {
                s.CommandAttack(col);
            }
            else
            {
                s.GotoPosition(position);
            }
        }
    }
}
