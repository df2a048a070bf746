/*
 * The achievements catalogue for the game (isAdmin false) or the back office (isAdmin true).
 */
using AlreNor.Services.MetaGame.Achievements.Model;
using RSG;

namespace AlreNor.Services.MetaGame.Achievements
{
    public static class AchievementsSDK
    {
        public static IPromise<AchievementsCatalogue> GetAll(bool isAdmin)
        {
            return AchievementsCatalogue.Get(isAdmin);
        }
    }
}
