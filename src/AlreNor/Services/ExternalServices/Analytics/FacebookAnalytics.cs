/*
 * Forwards events to the Facebook SDK. A colon-separated key becomes an event name plus
 * parameters, and an optional "value" entry is lifted out as the summed amount.
 */
using System.Collections.Generic;
using Facebook.Unity;
using AlreNor.Tools.Facebook;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class FacebookAnalytics : IAnalyticsProvider
    {
        public bool IsReady
        {
            get
            {
                return FB.IsInitialized;
            }
        }

        public void Init()
        {
            FbWraper.Init();
        }

        /// <summary>
        /// Writes into the passed dictionary, which gains name/keyN entries and loses "value".
        /// </summary>
        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            bool logValue = false;
            float value = 0f;
            var splitKeys = key.Split(':');
            var baseKey = splitKeys[0];
            if (parameters == null)
            {
                logValue = true;
                parameters = new Dictionary<string, object>();
            }

            //filling additional keys
            if (splitKeys.Length > 1)
            {
                // The first segment after the base is stored as "name" and later ones as "key2",
                // "key3"; e.g. "GDPR popup:ACCEPTED" logs event "GDPR popup" with name=ACCEPTED.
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

            if (parameters.ContainsKey("value"))
            {
                // The entry must hold a boxed float; it is removed so it is not also sent as a
                // parameter.
                value = (float)parameters["value"];
                parameters.Remove("value");

            }
            else
            {
                logValue = true;
            }

            if (logValue)
            {
                FB.LogAppEvent(baseKey, valueToSum: null, parameters: parameters);
            }
            else
            {
                FB.LogAppEvent(baseKey, value, parameters);
            }
        }
    }
}
