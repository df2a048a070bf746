/*
 * Fills a container object with one prefab instance per achievement in the catalogue that the
 * subclass's GetAchievements returns. Init removes earlier children first, so calling it again
 * rebuilds the list.
 */
using System;
using AlreNor.Services.MetaGame.Achievements.Model;
using AlreNor.Tools.Extensions;
using UnityEngine;
using RSG;

namespace AlreNor.Services.MetaGame.Achievements.Unity
{
    public abstract class AchievementsContainerComponent : MonoBehaviour
    {
        public GameObject AchievementsContainer;
        public GameObject AchievementPrefab;

        protected abstract IPromise<AchievementsCatalogue> GetAchievements();

        protected AchievementsContainerComponent() { }
        
        public void Init()
        {
            // Checked before anything is destroyed, so a missing prefab leaves the container
            // untouched.
            if (AchievementPrefab == null)
            {
                throw new Exception("Achievements Prefab was not defined");
            }
            
            foreach (GameObject child in AchievementsContainer.GetChildren())
            {
                Destroy(child);
            }
            
            // Instances are created when the promise resolves, which can be after Init returns.
            GetAchievements().Then(catalogue =>
            {
                foreach (Achievement achievement in catalogue.Achievements.Values)
                {
                    InitProduct(achievement);
                }
            });
        }

        protected virtual void InitProduct(Achievement achievement)
        {
            GameObject achievementGameObject = Instantiate(AchievementPrefab, AchievementsContainer.transform);
            AchievementComponent achievementComponent = achievementGameObject.GetComponent<AchievementComponent>();

            // The prefab's root object must carry a subclass of AchievementComponent.
            if (achievementComponent == null)
            {
                throw new Exception("The Achievement Prefab does not have a AchievementComponent script attached");
            }
            
            achievementComponent.Init(achievement);
        }
    }
}
