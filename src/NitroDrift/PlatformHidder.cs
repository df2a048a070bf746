using UnityEngine;

namespace NitroDrift
{
    public class PlatformHidder : MonoBehaviour
    {
        [Header("OS Specific")]
        public bool showOnIOS;
        public bool showOnAndroid;
        public bool showOnWebGL;

        [Header("Mobile Specific")]
        public bool showOnTablets;
        public bool showOnPhones;
    
        public void Awake()
        {
#if UNITY_IOS
            perform(showOnIOS);
#elif UNITY_WEBGL
            perform(showOnWebGL);
#else
            perform(showOnAndroid);
#endif
        }
    
        void perform(bool b)
        {
            if (!b)
            {
                Destroy(gameObject);
            }
            // additional checks for mobile devices
            else if (showOnTablets != showOnPhones)
            {
                bool tablet = isTablet();
                if (tablet && !showOnTablets)
                {
                    Destroy(gameObject);
                }
                else if (!tablet && !showOnPhones)
                {
                    Destroy(gameObject);
                }
            }
        }

        private bool isTablet()
        {
            return ((float)Screen.width / (float)Screen.height) > .7f;
        }
    }
}
