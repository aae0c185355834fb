// Stand-in for Parse push (namespace Parse): no push service here; the host (the example player or a test) delivers a
// received notification, its JSON payload, with ParsePush.Receive.
using System;
using UnityEngine;

namespace Parse
{
    public class ParsePushNotificationEventArgs : EventArgs
    {
        public string StringPayload { get; internal set; }
    }

    public static class ParsePush
    {
        public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;

        static ParsePush() { EngineHost.OnReset += () => ParsePushNotificationReceived = null; }

        // Delivers a notification with this payload (e.g. {"alert": "..."}) to the subscribers.
        public static void Receive(string payload)
        {
            ParsePushNotificationReceived?.Invoke(null, new ParsePushNotificationEventArgs { StringPayload = payload });
        }
    }
}
