// Stand-in for the Facebook SDK's app events (namespace Facebook.Unity): FB.LogAppEvent records each
// event in FB.LoggedEvents and prints it; the list is cleared when the engine loop resets.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        public class AppEvent
        {
            public string Name;
            public float? ValueToSum;
            public Dictionary<string, object> Parameters;
        }

        public static readonly List<AppEvent> LoggedEvents = new List<AppEvent>();

        static FB() { EngineLoop.Resetting += LoggedEvents.Clear; }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            LoggedEvents.Add(new AppEvent { Name = logEvent, ValueToSum = valueToSum, Parameters = parameters });
            string line = "[facebook] event " + logEvent;
            if (valueToSum.HasValue) line += " value " + valueToSum.Value;
            if (parameters != null && parameters.Count > 0)
                line += " (" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + ")";
            Console.WriteLine(line);
        }
    }
}
