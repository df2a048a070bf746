/*
 * Subscribes to "trigger" events carrying a CustomEvent through the required listener-reference
 * component, logging the message only when the filter passes, that is, when ShouldTrigger is true.
 */
using AlreNor.Services.DevTools.Event;
using UnityEngine;

[RequireComponent(typeof(ComponentListenerRef))]

public class EventTest : MonoBehaviour
{
    void Start ()
    {
        EventDispatcher.Listen<CustomEvent>(GetComponent<ComponentListenerRef>(), "trigger", e =>
        {
            Debug.Log(e.Message);

        }, e => e.ShouldTrigger);
    }

    internal class CustomEvent
    {
        public bool ShouldTrigger;
        public string Message;

        public CustomEvent(bool shouldTrigger, string message)
        {
            ShouldTrigger = shouldTrigger;
            Message = message;
        }
    }
}
