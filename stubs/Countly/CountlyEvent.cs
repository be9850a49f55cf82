// Stand-in for Countly's CountlyEvent: one analytics event (key, count, sum, segmentation) handed to
// Countly.PostEvent.
using System.Collections.Generic;

public class CountlyEvent
{
	public string Key;
	public int Count;
	public double Sum;
	public Dictionary<string, string> Segmentation;
}
