/*
 * Builds one setter row for each achievement in the catalogue. On Start, Init checks the prefab
 * and destroys the existing children of AchievementSettersContainer. It then fetches all
 * achievements and, once the promise resolves, instantiates AchievementSetterPrefab under the
 * container and binds each row to its achievement.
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
    public class CustomAchievementsSetterContainerComponent : MonoBehaviour
    {    
        public GameObject AchievementSettersContainer;
        public GameObject AchievementSetterPrefab;
        
        private void Start()
        {
            Init();
        }
        
        private void Init()
        {
            // Fails before any child is destroyed, so the container is left as it was.
            if (AchievementSetterPrefab == null)
                throw new Exception("Achievement Setter Prefab was not defined");

            foreach (var child in AchievementSettersContainer.GetChildren())
            {
                // Unity removes these at the end of the frame, while the new rows are added only
                // after the asynchronous fetch.
                Destroy(child);
            }

            GetAchievements().Then(catalogue =>
            {
                foreach (var achievement in catalogue.Achievements.Values)
                {
                    InitProduct(achievement);
                }
            });
        }


        private void InitProduct(Achievement achievement)
        {
            var achievementSetterObject = Instantiate(AchievementSetterPrefab, AchievementSettersContainer.transform);
    
            var achievementsSetterComponent = achievementSetterObject.GetComponent<CustomAchievementSetterComponent>();
            // Thrown inside the promise callback, so rows already built for earlier achievements
            // stay.
            if (achievementsSetterComponent == null)
                throw new Exception("The Achivement Setter Prefab does not have a CustomAchievementSetterComponent script attached");
            
            achievementsSetterComponent.Init(achievement);
        }

        private static IPromise<AchievementsCatalogue> GetAchievements()
        {
            return AchievementsController.GetAll();
        }
    }
}
