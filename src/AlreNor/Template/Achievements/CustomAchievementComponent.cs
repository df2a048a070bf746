/*
 * List entry for one achievement. Init, called by the container, fills in the name and a progress
 * bar for the next threshold, then loads the reward icon from the prize's shop product
 * asynchronously. Start makes sure the object has a Button whose click opens the shared popup for
 * the next threshold and logs the claim or the rejection.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Achievements.Unity;
using AlreNor.Services.UI.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Template.Achievements
{
    public class CustomAchievementComponent : AchievementComponent
    {
        public Text Name;
        public GameObject ProgressBar;
        public Image RewardIcon;

        private CustomAchievementPopupComponent _achievementPopupComponent;

        public CustomAchievementComponent(Achievement achievement) : base(achievement)
        {
        }

        public void Start()
        {
            // Reuses a Button already on the prefab and adds one only when it is missing.
            var button = gameObject.GetComponent<Button>();
            if (button == null)
                button = gameObject.AddComponent<Button>();

            button.onClick.AddListener(() =>
            {
                // Checked at click time, so the order of Start and Init does not matter; a missing
                // popup throws here.
                if (_achievementPopupComponent == null)
                    throw new System.Exception("The AchievementPopupComponent was not found on the popup game object");

                // The threshold is read again on click, so it reflects progress made since Init.
                // Closing the popup rejects this promise, and Catch logs it.
                _achievementPopupComponent.Show(Achievement.GetNextThreshold()).Then(() =>
                {
                    Debug.Log("Calimed reward");
                }).Catch(Debug.Log);
            });
        }

        public void Init(Achievement achievement,CustomAchievementPopupComponent achievementPopupComponent)
        {
            base.Init(achievement);
            _achievementPopupComponent = achievementPopupComponent;

            var nextThreshold = Achievement.GetNextThreshold();

            //Reward Info
            Name.text = Achievement.Name;

            var progressBar = ProgressBar.GetComponent<ProgressBarComponent>();

            progressBar.Init(nextThreshold);

            // The icon arrives later; RewardIcon keeps its previous sprite until the shop product
            // and icon have loaded.
            nextThreshold.Prize.GetShopProduct().Then(shopProduct => shopProduct.GetIcon()).Then(sprite =>
            {
                RewardIcon.sprite = sprite;
            });
        }
    }

}
