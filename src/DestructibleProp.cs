/*
 * Adds nothing to Stats; it only provides a separate Stats subtype.
 */
using UnityEngine;

public class DestructibleProp : Stats {
	
}
