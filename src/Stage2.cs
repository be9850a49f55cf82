/*
 * Gives this level a listener that adds nothing to the base class.
 */
using UnityEngine;

public class Stage2 : GameEventListener
{
}
