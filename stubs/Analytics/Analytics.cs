// Stand-in for Unity Analytics (UnityEngine.Analytics): CustomEvent keeps each event sent, for a test to read.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        // The events sent since the last EngineHost.Reset: name and a copy of the data.
        public static readonly List<KeyValuePair<string, Dictionary<string, object>>> SentEvents = new List<KeyValuePair<string, Dictionary<string, object>>>();

        static Analytics() { EngineHost.OnReset += SentEvents.Clear; }

        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            var data = eventData == null ? new Dictionary<string, object>() : new Dictionary<string, object>(eventData);
            SentEvents.Add(new KeyValuePair<string, Dictionary<string, object>>(customEventName, data));
            return AnalyticsResult.Ok;
        }
    }
}
