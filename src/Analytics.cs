/*
 * Forwards game events and timing samples to the Google Analytics tracker through one scene object
 * exposed by the static instance.
 */
using UnityEngine;

public class Analytics : MonoBehaviour
{
	private GoogleAnalyticsV3 googleAnalytics;
	
	public static Analytics instance = null;
	
	void Awake()
	{
		instance = this;
	}
	
	void Start()
	{
		googleAnalytics = GoogleAnalyticsV3.getInstance();
	}

	public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
	{
		// The tracker is null until Start runs, and any call made before then is dropped.
		if(googleAnalytics != null)
		{
			googleAnalytics.LogEvent(eventCategory, eventAction, eventLabel, value);
		}
	}
	
	public void LogTime(string timingCategory, long timingInterval, string timingName, string timingLabel)
	{
		if(googleAnalytics != null)
		{
			googleAnalytics.LogTiming(timingCategory, timingInterval, timingName, timingLabel);
		}
	}
}
