// Stand-in for the Google Analytics (v3) plug-in component: prints each hit, sends nothing.
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
    public void StartSession() { Host.Print("analytics", "session start"); }
    public void StopSession() { Host.Print("analytics", "session stop"); }
    public void LogScreen(string title) { Host.Print("analytics", "screen " + title); }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        Host.Print("analytics", "event " + eventCategory + " / " + eventAction + " / " + eventLabel + " / " + value);
    }
}
