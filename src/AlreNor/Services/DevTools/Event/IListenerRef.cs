/*
 * What EventDispatcher holds a listener by: an object that can be disposed, says whether it has
 * been, and runs its own clean-up in OnDispose. A handler whose listener is disposed is dropped at
 * the next trigger.
 */
namespace AlreNor.Services.DevTools.Event
{
    public interface IListenerRef
    {
        /// <summary>
        /// Disposes the listener.
        /// </summary>
        void Dispose();

        /// <summary>
        /// Disposes the listener when disposing is true.
        /// </summary>
        void Dispose(bool disposing);

        /// <summary>
        /// Whether the listener has been disposed.
        /// </summary>
        bool IsDisposed();

        /// <summary>
        /// The listener's own clean-up, run when it is disposed.
        /// </summary>
        void OnDispose();
    }
}
