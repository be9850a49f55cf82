/*
 * Muffles audio through an AudioLowPassFilter on the same object. While deafened, the cutoff eases
 * down toward 200 Hz; otherwise it eases back up toward 22000 Hz.
 */
using UnityEngine;

public class DeafenController : MonoBehaviour 
{
	private static DeafenController _instance;
	
	private AudioLowPassFilter filter;
	
	private bool deafened;
	
	private float freq = 22000;
	
	public static DeafenController instance
	{
		get
		{
			if(_instance == null)
				_instance = FindObjectOfType(typeof(DeafenController)) as DeafenController;
			return _instance;
		}
	}
	
	void Awake()
	{
		filter = GetComponent<AudioLowPassFilter>();
		filter.enabled = true;
		filter.cutoffFrequency = 22000;
	}
	
	public void StartEffect()
	{
		if(!deafened)
		{
			deafened = true;
		}
	}
	
	public void RemoveEffect()
	{
		deafened = false;
		// Update overwrites this cutoff on its next run with freq, which keeps easing up from its
		// current value.
		filter.cutoffFrequency = 22000;
	}
	
	void Update()
	{
		if(deafened)
		{
			// Lerping by 2*deltaTime closes about 3.3% of the gap per frame at 60 fps, for example
			// 22000 to 21273.
			freq = Mathf.Lerp(freq, 200, Time.deltaTime * 2);
			filter.cutoffFrequency = freq;
		}
		else
		{
			freq = Mathf.Lerp(freq, 22000, Time.deltaTime * 2);
			filter.cutoffFrequency = freq;
		}
	}
}
