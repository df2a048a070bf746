/*
 * Base for a named block of user data that turns itself into JSON, loads from and writes to the
 * local DataCache, and offers a CustomInit hook. Subclasses override Reset, Init and ToJSON. The
 * constructor runs Reset so state starts at defaults. Save hands the instance to UserDataSaver,
 * which writes it under the key it was registered with.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;
using RSG;
using UnityEngine;

namespace AlreNor.Services.CustomUserData
{
    [Obsolete("DataSaveModule Module has been deprecated. Please use the DataSave module")]
    public abstract class DataSaveModule : JSONBasedClass
    {
        /// <summary>
        /// Delay, TimeUnit and KeepOnLogout are stored as given and passed to
        /// DataCache.CacheJSONObject on every Cache call.
        /// </summary>
        private long Delay;
        private TIME_UNIT TimeUnit;
        private bool KeepOnLogout;

        protected DataSaveModule(long delay, TIME_UNIT timeUnit, bool keepOnLogout)
        {
            Delay = delay;
            TimeUnit = timeUnit;
            KeepOnLogout = keepOnLogout;
            // This virtual call runs a subclass's Reset before that subclass's constructor body,
            // so each override may only set up its own fields, as every override here does.
            Reset();
        }

        public virtual void Reset()
        {
        }

        protected void Save()
        {
            // Nothing is written if this instance is not registered in UserDataSaver.Modules.
            UserDataSaver.Cache(this);
        }

        public void Restore(string key, bool forceReset = false)
        {
            var jsonObject = DataCache.GetJSONObject(key, forceReset);
            // With no cached entry the current state is left as it is. Otherwise Reset runs first,
            // so Init starts from defaults instead of adding to old values.
            if (jsonObject == null)
                return;
            Reset();
            Init(jsonObject);
        }

        public void Cache(string key)
        {
            DataCache.CacheJSONObject(key, ToJSON(), Delay, TimeUnit, KeepOnLogout);
        }

        internal virtual IPromise<bool> CustomInit()
        {
            // The default hook resolves true at once; UserDataSaver.Pull waits on every registered
            // module's result after loading server data.
            return Promise<bool>.Resolved(true);
        }
    }
}
