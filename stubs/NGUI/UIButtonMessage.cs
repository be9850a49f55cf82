// Stand-in for NGUI's UIButtonMessage (NGUI 2.x): on a click sends functionName, with the clicked object, to target (or to its own object when target is null).
using UnityEngine;

public class UIButtonMessage : MonoBehaviour
{
	public GameObject target;
	public string functionName;

	void OnClick ()
	{
		if (!enabled || string.IsNullOrEmpty(functionName)) return;
		GameObject receiver = (target != null) ? target : gameObject;
		receiver.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
