// Stands in for Umeng analytics: each event is written to the log.
using UnityEngine;

namespace Umeng
{
    public static class Analytics
    {
        public static void Event(string eventId)
        {
            Debug.Log("Umeng: event " + eventId);
        }
    }
}
