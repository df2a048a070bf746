/*
 * Shows an ad-consent dialog and turns the player's choice into a promise result plus a consent
 * report to AdsCenter. Accept resolves the promise with true, Reject with false, and Close rejects
 * it with an exception; each also reports ACCEPTED, DENIED or UNKNOWN and then schedules Close.
 * The listeners settle the promise that GetCallBack created, so callers obtain it before any
 * button is pressed. Close either destroys the popup at once or plays the animator's close trigger
 * first.
 */
using System;
using AlreNor.Services.ExternalServices.Analytics;
using AlreNor.Services.DevTools;
using RSG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.ExternalServices.Ads
{
    public class GDPRPopup : MonoBehaviour
    {
        [Header("Buttons")]
        public Button AcceptButton;
        public Button RejectButton;
        public Button CloseButton;
        public Button PrivacyButton;

        [Header("Animator")]
        public Animator Animator;
        private IAdsProvider _provider;
        
        [Header("URL")]
        public string PrivacyURL = "https://studio.example/#/privacy";
        /// <summary>
        /// Must match a trigger parameter on Animator, since Close sets it by this name.
        /// </summary>
        public string AnimatorCloseTrigger = "Close";

        /// <summary>
        /// Shared by GetCallBack, which hands it out, and the button listeners, which settle it.
        /// </summary>
        private Promise<bool> _closePromise;

        private void Awake()
        {
            if (string.IsNullOrEmpty(PrivacyURL))
            {
                PrivacyURL = "https://studio.example/#/privacy";
            }
            else if (!PrivacyURL.StartsWith("http://") && !PrivacyURL.StartsWith("https://"))
            {
                PrivacyURL = "http://" + PrivacyURL;
            }

            SetupButtons();
        }

        /// <summary>
        /// Reuses the current promise while it is still pending, so repeated calls share one
        /// result; once it is settled or missing, a new one is created.
        /// </summary>
        internal IPromise<bool> GetCallBack()
        {
            if(_closePromise == null || _closePromise.CurState != PromiseState.Pending)
                _closePromise = new Promise<bool>();
            
            return _closePromise;
        }
        
        private void SetupButtons()
        {
            if (AcceptButton != null)
            {
                // Clearing first leaves this handler as the only listener on the button.
                AcceptButton.onClick.RemoveAllListeners();
                AcceptButton.onClick.AddListener(() =>
                {
                    _closePromise.Resolve(true);
                    AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.ACCEPTED);
                    Sequence.Run(Close, 0.2f);
                });
            }

            if (RejectButton != null)
            {
                RejectButton.onClick.RemoveAllListeners();
                RejectButton.onClick.AddListener(() =>
                {
                    _closePromise.Resolve(false);
                    AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.DENIED);
                    Sequence.Run(Close, 0.2f);
                });
            }

            if (CloseButton != null)
            {
                CloseButton.onClick.RemoveAllListeners();
                CloseButton.onClick.AddListener(() =>
                {
                    // Dismissing counts as no decision, so the promise is rejected instead of
                    // resolved.
                    _closePromise.Reject(new Exception("No status defined."));
                    AdsCenter.Instance.SetGDPRConsent(GDPREvents.CONSENT_TYPE.UNKNOWN);
                    Sequence.Run(Close, 0.2f);
                });
            }

            if (PrivacyButton != null)
            {
                PrivacyButton.onClick.RemoveAllListeners();
                PrivacyButton.onClick.AddListener(() =>
                {
                    Application.OpenURL(PrivacyURL);
                });
            }
        }

        private void Close()
        {
            // Without an Animator there is no close animation to wait for, so the popup is removed
            // immediately.
            if (Animator == null)
            {
                Destroy(gameObject);
                return;
            }
            
            Animator.SetTrigger(AnimatorCloseTrigger);
            Sequence.Run(() => Destroy(gameObject), 1f);
        }
    }
}
