/*
 * Modal that shows one achievement threshold and lets the user claim its reward. Show stores the
 * threshold, fills in the texts and icon, activates the object and returns a new promise. The
 * claim button resolves that promise after AchievementsController.ClaimReward succeeds; the close
 * button hides the popup and rejects it.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using RSG;
using RSG.Promises;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Achievements
{
    public class CustomAchievementPopupComponent : MonoBehaviour
    {
        public Text Title;
        public Text Description;
        public Image RewardIcon;

        public Button CloseButton;
        public Button ClaimButton;

        public AchievementThreshold AchievementThreshold;

        /// <summary>
        /// Replaced on each Show, so only the latest caller is resolved or rejected.
        /// </summary>
        private Promise _claimPromise;

        private static CustomAchievementPopupComponent _popup;
        
        public void Start()
        {
            CloseButton.onClick.AddListener(() =>
            {
                gameObject.SetActive(false);
                if (_claimPromise != null)
                    _claimPromise.Reject(new Exception("User Cancelled"));
            });

            ClaimButton.onClick.AddListener(() =>
            {
                // For an incomplete threshold the claim button does nothing and the popup stays
                // open.
                if (!AchievementThreshold.IsComplete)
                    return;

                AchievementsController.ClaimReward(AchievementThreshold.Achievement.Id).Then(reward =>
                {
                    // Hidden and resolved only after the server claim succeeds; on failure the
                    // popup stays open.
                    gameObject.SetActive(false);
                    _claimPromise.Resolve();
                });
            });
            
        }

        public IPromise Show(AchievementThreshold achievementThreshold)
        {
            _claimPromise = new Promise();
            AchievementThreshold = achievementThreshold;
            
            Title.text = AchievementThreshold.Achievement.Name;
            Description.text = AchievementThreshold.Description;
            
            AchievementThreshold.Prize.GetShopProduct().Then(shopProduct => shopProduct.GetIcon()).Then(sprite =>
            {
                RewardIcon.sprite = sprite;
            });

            
            // If the object started inactive, Unity runs Start on this first activation, which
            // wires both buttons.
            gameObject.SetActive(true);

            return _claimPromise;
        }
    
    }

}
