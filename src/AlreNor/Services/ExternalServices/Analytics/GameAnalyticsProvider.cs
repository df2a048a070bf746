/*
 * Maps events to GameAnalytics calls: level start and end become progression events, earned and
 * spent resources become resource events, and any other key becomes a design event. Each branch
 * reads fixed dictionary keys, so parameters must hold the entries its branch needs.
 */
using System;
using System.Collections.Generic;
using GameAnalyticsSDK;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class GameAnalyticsProvider : IAnalyticsProvider
    {
        public bool IsReady
        {
            get
            {
                return true;
            }
        }

        public void Init()
        {            
            // The GameAnalytics component is put on a new GameObject before Initialize is called.
            new GameObject("GameAnalytics").AddComponent<GameAnalytics>();
            GameAnalytics.Initialize();
        }

        public void SendEvent(string key, Dictionary<string, object> parameters)
        {
            if (string.Equals(key, CommonEventName.StartGame))
            {
                GameAnalytics.NewProgressionEvent(GAProgressionStatus.Start, parameters["progression01"].ToString(), parameters.ContainsKey("progression02") ? parameters["progression02"].ToString() : null);
            } else if (string.Equals(key, CommonEventName.EndGame))
            {
                string status = (string)parameters["status"];
                // Only status "fail" maps to Fail; any other status counts as Complete, and score
                // defaults to 0.
                GameAnalytics.NewProgressionEvent(status.Equals("fail") ? GAProgressionStatus.Fail : GAProgressionStatus.Complete, parameters["progression01"].ToString(), parameters.ContainsKey("progression02") ? parameters["progression02"].ToString() : null, null, parameters.ContainsKey("score") ? Convert.ToInt32(parameters["score"]) : 0);
            }
            else if (string.Equals(key, CommonEventName.InAppTransactionSucceeded))
            {
            }
            else if (string.Equals(key, CommonEventName.EarnedResources) || string.Equals(key, CommonEventName.SpentResources))
            {
                // Earned is a Source and spent is a Sink; amount must be a boxed float. Any
                // unmatched key falls to the design event below, whose value defaults to 1.
                GameAnalytics.NewResourceEvent(string.Equals(key, CommonEventName.EarnedResources) ? GAResourceFlowType.Source : GAResourceFlowType.Sink, (string)parameters["name"], (float)parameters["amount"], (string)parameters["itemType"], (string)parameters["itemId"]);
            } else
                GameAnalytics.NewDesignEvent(key, parameters.ContainsKey("value") ? (float)parameters["value"] : 1f);

        }
    }
}
