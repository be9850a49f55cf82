/*
 * Registers shopSpawn as a shop connection point on Start.
 */
using UnityEngine;


public class ShopConnectionPoint : MonoBehaviour
{
	public Transform shopSpawn;
	public void Start ()
	{
		Shop.instance.RegisterConnectionPoint(shopSpawn);
	}
}
