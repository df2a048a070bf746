/*
 * Scales the EventSystem drag threshold to screen density once, on Awake, so that a drag needs
 * about the same physical distance on every device.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace AlreNor.Tools.Class {
    [RequireComponent(typeof(EventSystem))]
    public class AdaptDpiDragThreshold : MonoBehaviour {
        [SerializeField] private int referenceDpi = 100;
        [SerializeField] private float referencePixelDrag = 8f;

        private void Awake() {
            UpdatePixelDrag(Screen.dpi);
        }

        private void UpdatePixelDrag(float screenDpi) {
            EventSystem eventSystem = GetComponent<EventSystem>();
            // Example with the defaults: at 400 dpi, 400 / 100 * 8 = 32 pixels; if Screen.dpi
            // reports 0 (unknown), the reference dpi is assumed, giving 8 pixels.
            if (screenDpi <= 0) screenDpi = referenceDpi;
            eventSystem.pixelDragThreshold = Mathf.RoundToInt(screenDpi / referenceDpi * referencePixelDrag);
        }
    }
}
