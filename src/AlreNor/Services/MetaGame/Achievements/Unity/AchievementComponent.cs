/*
 * Base for Unity components that show one achievement; Init stores it, and subclasses override
 * Init to add their own setup.
 */
using AlreNor.Services.MetaGame.Achievements.Model;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Unity
{
    public abstract class AchievementComponent : MonoBehaviour
    {
        public AchievementComponent(Achievement achievement)
        {
            Init(achievement);
        }
        
        public Achievement Achievement { get; private set; }

        public virtual void Init(Achievement achievement)
        {
            Achievement = achievement;
        }
    }
}
