// Stand-in for the Google Analytics V3 plugin: prints each event and timing as one line and keeps
// those lines in Logged, in order, for tests to read.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV3
{
    public static readonly List<string> Logged = new List<string>();

    private static GoogleAnalyticsV3 instance;

    public static GoogleAnalyticsV3 getInstance()
    {
        if (instance == null)
        {
            instance = new GoogleAnalyticsV3();
        }
        return instance;
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Log("event " + eventCategory + " " + eventAction + " " + eventLabel + " " + value);
    }

    public void LogTiming(string timingCategory, long timingInterval, string timingName, string timingLabel)
    {
        Log("timing " + timingCategory + " " + timingInterval + " " + timingName + " " + timingLabel);
    }

    private static void Log(string line)
    {
        Logged.Add(line);
        Debug.Log("Analytics: " + line);
    }
}
