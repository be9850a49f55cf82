using UnityEngine;

public class SocialVersionToLabel : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Shows the build number on the label.
		GetComponent<UILabel>().text = WebSocialConfig.instance.buildNumber.ToString();
	}
	
}
