/*
 * Achievement list that fills itself on Start by calling the inherited Init. Its overrides fetch
 * the catalogue from AchievementsController.GetAll and build each entry from AchievementPrefab
 * under AchievementsContainer. Every entry gets the same Popup.
 */
using System;
using AlreNor.Services.MetaGame;
using AlreNor.Services.MetaGame.Achievements;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Services.MetaGame.Achievements.Unity;
using AlreNor.Tools.Extensions;
using RSG;
using UnityEngine;


namespace AlreNor.Template.Achievements
{
    public class CustomAchievementsContainerComponent : AchievementsContainerComponent
    {
        public CustomAchievementPopupComponent Popup;

        private void Start()
        {
            Init();
        }

        protected override IPromise<AchievementsCatalogue> GetAchievements()
        {
            return AchievementsController.GetAll();
        }

        protected override void InitProduct(Achievement achievement)
        {
            var achievementObject = Instantiate(AchievementPrefab, AchievementsContainer.transform);
            var achievementComponent = achievementObject.GetComponent<CustomAchievementComponent>();
            // The prefab must carry CustomAchievementComponent, not just the base component, or
            // building the list stops here.
            if (achievementComponent == null)
                throw new Exception("The Achievement Prefab does not have a AchievementComponent script attached");
            
            achievementComponent.Init(achievement,Popup);
        }
    }
}
