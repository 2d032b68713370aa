// Stands in for GameAnalytics (GameAnalyticsSDK): each event is written to the log.
using UnityEngine;

namespace GameAnalyticsSDK
{
    public enum GAResourceFlowType
    {
        Source = 1,
        Sink = 2
    }

    public static class GameAnalytics
    {
        /// <summary>
        /// Unlike the GameAnalytics SDK, which queues each event and sends it to its servers, no
        /// method of this stub sends anything.
        /// </summary>
        public static void NewBusinessEvent(string currency, int amount, string itemType, string itemId, string cartType)
        {
            Debug.Log(string.Format("GameAnalytics: business {0} {1} {2}:{3} cart {4}", amount, currency, itemType, itemId, cartType));
        }

        public static void NewBusinessEventGooglePlay(string currency, int amount, string itemType, string itemId, string cartType, string receipt, string signature)
        {
            Debug.Log(string.Format("GameAnalytics: business {0} {1} {2}:{3} cart {4} receipt {5} signature {6}", amount, currency, itemType, itemId, cartType, receipt, signature));
        }
    }
}

namespace GameAnalyticsSDK.Wrapper
{
    public static class GA_Wrapper
    {
        public static void AddDesignEvent(string eventID)
        {
            Debug.Log("GameAnalytics: design " + eventID);
        }

        public static void AddDesignEvent(string eventID, float eventValue)
        {
            Debug.Log("GameAnalytics: design " + eventID + " = " + eventValue);
        }

        public static void AddResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log(string.Format("GameAnalytics: resource {0} {1} {2} {3}:{4}", flowType, amount, currency, itemType, itemId));
        }
    }
}
