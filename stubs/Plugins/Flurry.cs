// Stand-in for the Flurry analytics SDK (FlurryAnalytics.Flurry, IAnalytics, LogLevel,
// EventRecordStatus): it prints what it is given.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FlurryAnalytics
{
    public enum LogLevel
    {
        CriticalOnly = 1
    }

    public enum EventRecordStatus
    {
        Failed = 0,
        Recorded = 1
    }

    public interface IAnalytics
    {
        void SetLogLevel(LogLevel level);
        void StartSession(string iOSApiKey, string androidApiKey);
        EventRecordStatus LogEvent(string eventName, Dictionary<string, string> parameters);
    }

    public sealed class Flurry : IAnalytics
    {
        static Flurry instance;

        // Set once a session has started: an event before it is not recorded.
        string sessionKey;

        public static Flurry Instance
        {
            get
            {
                if (instance == null)
                    instance = new Flurry();
                return instance;
            }
        }

        public void SetLogLevel(LogLevel level) { Debug.Log("Flurry: log level " + level); }

        public void StartSession(string iOSApiKey, string androidApiKey)
        {
            // The stand-in plays the Android build (Application.platform).
            sessionKey = androidApiKey;
            Debug.Log("Flurry: session started with " + androidApiKey);
        }

        public EventRecordStatus LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            var status = sessionKey == null ? EventRecordStatus.Failed : EventRecordStatus.Recorded;
            var values = parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            Debug.Log("Flurry: event " + eventName + " {" + values + "} " + status);
            return status;
        }
    }
}
