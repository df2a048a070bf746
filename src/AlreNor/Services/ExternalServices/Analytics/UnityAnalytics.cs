/*
 * Sends events to Unity Analytics as custom events, splitting the key the same way the Facebook
 * provider does but passing every parameter through unchanged.
 */
using System.Collections.Generic;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class UnityAnalytics : IAnalyticsProvider
    {
        /// <summary>
        /// Readiness follows whether Unity Analytics is enabled.
        /// </summary>
        public bool IsReady { get { return UnityEngine.Analytics.Analytics.enabled; } }        

        public void Init()
        {
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            var splitKeys = key.Split(':');
            var baseKey = splitKeys[0];
            if (parameters == null)
            {                
                parameters = new Dictionary<string, object>();
            }
            
            //filling additional keys
            if (splitKeys.Length > 1)
            {
                // E.g. "Shop:open:gems" sends "Shop" with name=open and key2=gems; the passed
                // dictionary is written into.
                for (int i = 1; i < splitKeys.Length; i++)
                {
                    var paramKey = "key" + i;
                    if (i == 1)
                    {
                        paramKey = "name";
                    }
                    parameters[paramKey] = splitKeys[i];
                }
            }            

            UnityEngine.Analytics.Analytics.CustomEvent(baseKey, parameters);
        }
    }
}
