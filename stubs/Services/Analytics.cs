// Stand-in for Unity Analytics: each custom event is written to the log with its data.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Debug.Log("[Analytics] " + customEventName + " " + JsonConvert.SerializeObject(eventData));
        }
    }
}
