/*
 * Mirrors rewarded-ad availability onto two inspector events. Awake subscribes to the loaded and
 * started notifications for the object's lifetime, then fires one event from the current state.
 */
using AlreNor.Services.DevTools.EventListener;
using UnityEngine.Events;
using UnityEngine;

namespace AlreNor.Services.ExternalServices.Ads
{
    public class RewardedLoaderBehaviour: MonoBehaviour
    {
        public UnityEvent RewardedReady;
        public UnityEvent RewardedNotReady;

        private void Awake()
        {
            EventListenerCenter.Default.SubscribeUntilDestroy<bool>(AdsCenter.Notif_Rewarded_Loaded, gameObject, (result) =>
            {
                RewardedReady.Invoke();
            });
            EventListenerCenter.Default.SubscribeUntilDestroy<bool>(AdsCenter.Notif_Rewarded_Started, gameObject, (result) =>
            {
                RewardedNotReady.Invoke();
            });

            // A load notification sent before Awake would be missed, so this check gives listeners
            // their starting state.
            if (AdsCenter.Instance.IsRewardedReady)
            {
                RewardedReady.Invoke();
            }
            else
            {
                RewardedNotReady.Invoke();
            }
        }
    }
}
