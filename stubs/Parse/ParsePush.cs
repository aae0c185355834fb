// Stand-in for Parse push (namespace Parse): no push service here; a test raises a received notification with
// ParsePush.ReceiveForTest.
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Parse
{
    public class ParsePushNotificationEventArgs : EventArgs
    {
        public IDictionary<string, object> Payload { get; internal set; }
        public string StringPayload { get; internal set; }
    }

    public static class ParsePush
    {
        public static event EventHandler<ParsePushNotificationEventArgs> ParsePushNotificationReceived;

        static ParsePush() { EngineHost.OnReset += () => ParsePushNotificationReceived = null; }

        // Test-facing: delivers a notification with this payload (e.g. {"alert": "..."}) to the subscribers.
        public static void ReceiveForTest(IDictionary<string, object> payload)
        {
            var args = new ParsePushNotificationEventArgs { Payload = payload, StringPayload = JsonSerializer.Serialize(payload) };
            ParsePushNotificationReceived?.Invoke(null, args);
        }
    }
}
