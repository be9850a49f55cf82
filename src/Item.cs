/*
 * Base item component with base and friendly names, whose ToString appends baseName to the default
 * description.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
	public string baseName = string.Empty;
	public string friendlyName = string.Empty;

	public override string ToString ()
	{
		return base.ToString () + " (" + baseName + ")";
	}
}
