/*
 * End-of-game page behaviour. It reads the purchase save at Start. When enabled while the pager is
 * in ENDGAME status, it drops the "game" event pool and calls an overridable hook. Home runs an
 * overridable click hook, then returns home, showing an interstitial first unless NoAds is set.
 */
using UnityEngine;
using UnityEngine.UI;

using AlreNor.Services.DevTools.EventListener;
using AlreNor.Services.CustomUserData;
using AlreNor.Services.ExternalServices.Analytics;


using AlreNor.Tools.Extensions;
using AlreNor.Services.ExternalServices.Ads;
using RSG;

namespace AlreNor.Template
{
    public class EndGameController : MonoBehaviour
    {
        protected PageManager pager;
        protected IapSaveModule IapSaveModule;

        /// <summary>
        /// Must be called before the object is enabled; with no pager, OnEnable returns early.
        /// </summary>
        public void Init(PageManager pager) { this.pager = pager; }

        void Start()
        {
            // A missing save leaves this null, which GoToHome treats the same as not having bought
            // ad removal.
            IapSaveModule = DataSave.Get<IapSaveModule>("KEY_IAP_SAVE");
        }

        void OnEnable()
        {
            if (pager == null)
                return;

            if (pager.Status != PAGE_STATUS.ENDGAME)
                return;

            EventListenerCenter.DestroyPool("game");
            DuringEnable();
        }

        protected virtual void DuringEnable()
        {
        }

        public void Home()
        {
            OnClick();
            GoToHome();
        }

        protected void GoToHome()
        {
            // The ad path is taken when there is no save or NoAds is false.
            if (IapSaveModule == null || IapSaveModule.NoAds == false)
            {
                if (AdsCenter.Instance == null)
                {
                    pager.DisplayHome();
                    return;
                }

                AdsCenter
                    .Instance
                    .DisplayInterstitial()
                    .ThenInMainThread(v =>
                    {
                        // The ad is reported to analytics only when v is true, but home is shown
                        // either way.
                        if (v)
                            AnalyticsCenter.PrintAds(AdsCenter.ADS_TYPE.Interstitial);
                    pager.DisplayHome();
                    })
                    .Catch(err =>
                    {
                        // A failed ad still leads home.
                        pager.DisplayHome();
                    })
                    .Done();
            }
            else
            {
                pager.DisplayHome();
            }
        }

        protected virtual void OnClick() { }
    }
}
