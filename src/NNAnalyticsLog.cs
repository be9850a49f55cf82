/*
 * Sends the configured category and subcategory analytics event when OnClick runs.
 */
using UnityEngine;

public class NNAnalyticsLog : MonoBehaviour {

	public string category;
	public string subCategory;

	void OnClick() {
		Analytics.instance.Event(category,subCategory);
	}
}
