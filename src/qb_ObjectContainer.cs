/*
 * Declares another MonoBehaviour with no members, distinct from qb_Object only by type.
 */
using UnityEngine;

public class qb_ObjectContainer : MonoBehaviour 
{

}
