/*
 * Sends the start and the end of a game through AnalyticsCenter under the common event names, with the
 * progression keys the providers read: progression01 is the mode suffix (or the game type when there is
 * none), progression02 the level of a stage game, and an end also carries its lower-case status and score.
 */
using System.Collections.Generic;

namespace AlreNor.Services.ExternalServices.Analytics
{
    public static class GameEvents
    {
        /// <summary>
        /// Sends START_GAME for a level played with the given skin.
        /// </summary>
        public static void StartGame(GAME_TYPE type, int level, string skin, string suffix)
        {
            Dictionary<string, object> parameters = Progression(type, level, suffix);
            parameters["skin"] = skin;
            AnalyticsCenter.SendEvent(CommonEventName.StartGame, parameters);
        }

        /// <summary>
        /// Sends END_GAME with its status ("fail" or "complete"), score, name, progress in percent and
        /// whether the score is a new best.
        /// </summary>
        public static void EndGame(GAME_TYPE type, COMPLETION_STATUS status, float score, bool isBestScore, string name, int level, int progress, string suffix)
        {
            Dictionary<string, object> parameters = Progression(type, level, suffix);
            parameters["status"] = status.ToString().ToLower();
            parameters["score"] = score;
            parameters["best"] = isBestScore;
            parameters["name"] = name;
            parameters["progress"] = progress;
            AnalyticsCenter.SendEvent(CommonEventName.EndGame, parameters);
        }

        private static Dictionary<string, object> Progression(GAME_TYPE type, int level, string suffix)
        {
            Dictionary<string, object> parameters = new Dictionary<string, object>()
            {
                {"progression01", string.IsNullOrEmpty(suffix) ? type.ToString().ToLower() : suffix}
            };
            if (type == GAME_TYPE.STAGE)
                parameters["progression02"] = "level" + level;
            return parameters;
        }
    }
}
