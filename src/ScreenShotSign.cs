/*
 * Declares a SignClick subtype that adds no members of its own.
 */
using UnityEngine;

public class ScreenShotSign : SignClick
{


}
