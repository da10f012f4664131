// Stand-in for the Firebase analytics SDK (namespace Firebase.Analytics): user properties and events
// are recorded (FirebaseAnalytics.UserProperties, FirebaseAnalytics.LoggedEvents) and printed; both are
// cleared when the engine loop resets.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public class Event
        {
            public string Name;
            public string ParameterName;
            public object ParameterValue;
        }

        public static readonly List<Event> LoggedEvents = new List<Event>();
        public static readonly Dictionary<string, string> UserProperties = new Dictionary<string, string>();

        static FirebaseAnalytics()
        {
            EngineLoop.Resetting += () => { LoggedEvents.Clear(); UserProperties.Clear(); };
        }

        public static void SetUserProperty(string name, string property)
        {
            UserProperties[name] = property;
            Console.WriteLine("[firebase] user property " + name + " = " + property);
        }

        public static void LogEvent(string name) { Log(name, null, null); }

        public static void LogEvent(string name, string parameterName, string parameterValue) { Log(name, parameterName, parameterValue); }

        /// <summary>
        /// Only the no-parameter, string and double forms exist here. The Firebase SDK also has
        /// long and int overloads and one taking an array of Parameter.
        /// </summary>
        public static void LogEvent(string name, string parameterName, double parameterValue) { Log(name, parameterName, parameterValue); }

        private static void Log(string name, string parameterName, object parameterValue)
        {
            LoggedEvents.Add(new Event { Name = name, ParameterName = parameterName, ParameterValue = parameterValue });
            Console.WriteLine("[firebase] event " + name + (parameterName == null ? "" : " (" + parameterName + "=" + parameterValue + ")"));
        }
    }
}
