/* Stands in for the GameAnalytics SDK (GameAnalyticsSDK): the component and its static event calls,
 * each of which prints one line. */
using UnityEngine;

namespace GameAnalyticsSDK
{
    /// <summary>
    /// Events are neither queued nor sent to the GameAnalytics servers, as the real SDK does, and
    /// Initialize reads no game keys or settings.
    /// </summary>
    public enum GAProgressionStatus { Undefined, Start, Complete, Fail }
    public enum GAResourceFlowType { Undefined, Source, Sink }

    public class GameAnalytics : MonoBehaviour
    {
        public static void Initialize() { Debug.Log("[GameAnalytics] Initialize"); }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02)
        {
            Debug.Log("[GameAnalytics] progression " + status + " " + progression01 + " " + progression02);
        }

        public static void NewProgressionEvent(GAProgressionStatus status, string progression01, string progression02, string progression03, int score)
        {
            Debug.Log("[GameAnalytics] progression " + status + " " + progression01 + " " + progression02 + " " + progression03 + " score=" + score);
        }

        public static void NewResourceEvent(GAResourceFlowType flowType, string currency, float amount, string itemType, string itemId)
        {
            Debug.Log("[GameAnalytics] resource " + flowType + " " + currency + " " + amount + " " + itemType + " " + itemId);
        }

        public static void NewDesignEvent(string eventName, float eventValue)
        {
            Debug.Log("[GameAnalytics] design " + eventName + " " + eventValue);
        }
    }
}
