// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics): it prints the events it is
// given.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var values = eventData == null ? "" : string.Join(", ", eventData.Select(p => p.Key + "=" + p.Value));
            // Only logs and returns Ok; Unity sends the event and can return errors.
            Debug.Log("Analytics: event " + customEventName + " {" + values + "}");
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult FlushEvents()
        {
            Debug.Log("Analytics: flush");
            return AnalyticsResult.Ok;
        }
    }
}
