using UnityEngine;

public class SocialVersionToAnalytics : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// Reports the build number as the analytics app version.
		GetComponent<Countly>().AppVersion = WebSocialConfig.instance.buildNumber.ToString();
	}
}
