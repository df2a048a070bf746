/*
 * Classifies the device as a phone or a tablet from its physical screen diagonal in inches. The
 * diagonal comes from pixel size divided by the reported dpi. The first result is cached in a
 * static field and returned on every later call.
 */
using UnityEngine;

namespace AlreNor.Tools {
    public static class DeviceDetector {
        public enum DEVICE_TYPE {
            UNKNOWN,
            PHONE,
            TABLET,
            UNITY_EDITOR
        }

        /// <summary>
        /// Stays UNKNOWN until the first classification, which also marks the cache as filled.
        /// </summary>
        private static DEVICE_TYPE active_device = DEVICE_TYPE.UNKNOWN;

        private static AndroidJavaObject mConfig = null;
        private static AndroidJavaObject mWindowManager = null;

        //Device type check based on the screen diagonal in inches
        private static DEVICE_TYPE GetAndroidDeviceType() {
            if (active_device != DEVICE_TYPE.UNKNOWN) {
                return active_device;
            }

            // Dividing an int by the float dpi gives inches as a float.
            float x = Screen.width / Screen.dpi;
            float y = Screen.height / Screen.dpi;
            float diag = Mathf.Sqrt(Mathf.Pow(x, 2) + Mathf.Pow(y, 2));
            // For example, 1080x1920 at 440 dpi is about 2.45 by 4.36 inches, a diagonal of about
            // 5.0, so the device is a PHONE.
            if (diag > 6.5f) {
                active_device = DEVICE_TYPE.TABLET;
            } else {
                active_device = DEVICE_TYPE.PHONE;
            }

            return active_device;
        }

        /// <summary>
        /// Every platform goes through the diagonal check.
        /// </summary>
        public static DEVICE_TYPE GetDeviceType() {
            if (active_device != DEVICE_TYPE.UNKNOWN) {
                return active_device;
            }

            return GetAndroidDeviceType();
        }
    }
}
