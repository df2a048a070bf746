/*
 * Base listener handle that follows the disposable pattern, with OnDispose as the hook where
 * subclasses do their own cleanup.
 */
using System;

namespace AlreNor.Services.DevTools.Event
{
    public class ListenerRef : IListenerRef, IDisposable
    {
        public ListenerRef()
        {
        }

        //Specific behaviour on the object
        public virtual void OnDispose()
        {
        }

        #region IDisposable management
        ~ListenerRef()
        {
            // The finalizer calls the public Dispose, so OnDispose can also run on the finalizer
            // thread if Dispose was never called.
            Dispose();
        }

        //Remaining methods for the disposable pattern
        private bool disposed = false;

        public bool IsDisposed()
        {
            return disposed;
        }

        public void Dispose(bool disposing)
        {
            // A false argument clears the disposed flag and skips OnDispose. A true argument runs
            // OnDispose only the first time.
            if (!disposing)
            {
                disposed = false;
                return;
            }

            if (disposed)
            {
                return;
            }

            //Called by the Dispose method
            if (disposing)
            {
                OnDispose();
            }

            disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
