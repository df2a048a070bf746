/* Stands in for VoxelBusters Native Plugins' game services (Game Center / Play Games): no player is
 * signed in, so every call answers "not logged in". */
using System;

namespace VoxelBusters.NativePlugins
{
    public static class NPBinding
    {
        public static GameServices GameServices { get; } = new GameServices();
    }

    public class GameServices
    {
        private const string NotLoggedIn = "not logged in";

        public LocalUser LocalUser { get; } = new LocalUser();

        /// <summary>
        /// Like the score and progress reports, this calls back at once with a not-logged-in
        /// failure, whereas the plugin would query the platform's game service.
        /// </summary>
        public void LoadAchievements(Action<Achievement[], string> onCompletion)
        {
            onCompletion?.Invoke(new Achievement[0], NotLoggedIn);
        }

        public void ReportScoreWithID(string leaderboardGID, long score, Action<bool, string> onCompletion)
        {
            onCompletion?.Invoke(false, NotLoggedIn);
        }

        public void ReportProgressWithID(string achievementGID, double percentageCompleted, Action<bool, string> onCompletion)
        {
            onCompletion?.Invoke(false, NotLoggedIn);
        }

        public Leaderboard CreateLeaderboardWithID(string leaderboardGID) { return new Leaderboard { GlobalIdentifier = leaderboardGID }; }
    }

    public class LocalUser
    {
        public string Identifier { get { return null; } }
    }

    public class Achievement { }

    public class Score
    {
        public long Value { get; set; }
    }

    public class Leaderboard
    {
        public string GlobalIdentifier { get; set; }
        public int MaxResults { get; set; }

        public void LoadPlayerCenteredScores(Action<Score[], Score, string> onCompletion)
        {
            onCompletion?.Invoke(new Score[0], null, "not logged in");
        }
    }
}
