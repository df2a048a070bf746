/*
 * Reports events to Tenjin from a MonoBehaviour, so it must sit on a GameObject to connect.
 * Unity's Start gets the instance and connects, and each resume reconnects; SendEvent uses the
 * stored instance and passes only the key and an optional value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public class TenjinProvider : MonoBehaviour, IAnalyticsProvider
    {
        static readonly string API_KEY = "YOUR_TENJIN_API_KEY";
                
        public BaseTenjin TenjinInstance;

        public bool IsReady
        {
            get
            {
                return true;
            }
        }

        void Start()
        {
            TenjinInstance = Tenjin.getInstance(API_KEY);
            // Device fields Tenjin is allowed to collect; they are set before Connect.
            List<string> optInParams = new List<string>() {
                "ip_address",
                "advertising_id",
                "developer_device_id",
                "limit_ad_tracking",
                "referrer",
                "iad",
                "os_version",
                "build_id",
                "device",
                "platform",
                "os_version_release",
                "connection_type",
                "timezone"
            };
            TenjinInstance.OptInParams(optInParams);

            TenjinInstance.Connect();
        }

        /// <summary>
        /// Left empty because connecting happens in Start, so SendEvent relies on Start having run.
        /// </summary>
        void IAnalyticsProvider.Init()
        {
        }

        public void SendEvent(string key, Dictionary<string, object> parameters = null)
        {
            if(parameters != null && parameters.ContainsKey("value"))
            {
                // Only "value" is forwarded, as a string; other parameters are dropped.
                TenjinInstance.SendEvent(key, parameters["value"].ToString());  
            } else {
                TenjinInstance.SendEvent(key);
            }            
        }

        void OnApplicationPause(bool pause)
        {
            // Pause false means the app is resuming.
            if (!pause)
            {
                TenjinInstance = Tenjin.getInstance(API_KEY);
                TenjinInstance.Connect();                
            }
        }
    }
}
