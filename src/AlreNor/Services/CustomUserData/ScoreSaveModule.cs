/*
 * Keeps a current score plus one best score per rank id, in the JSON form {score, BestScores:
 * [{rankId, score}, ...]}. Setting Score caches the module at once through Save. Best-score
 * changes stay in memory until the module is next cached or pushed.
 */
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Services.GamingCloud;

namespace AlreNor.Services.CustomUserData
{
    public class ScoreSaveModule : DataSaveModule
    {
        private Dictionary<string, int> bestScores = new Dictionary<string, int>();
        private int _score;

        public ScoreSaveModule() : base(-1, TIME_UNIT.Seconds, false)
        {
        }

        public int Score
        {
            get => _score;

            set
            {
                _score = value;
                // Each assignment triggers a cache write through UserDataSaver.
                Save();
            }
        }

        public override void Init(JSONObject json)
        {
            // Assigns the field rather than Score, so loading does not trigger a Save.
            _score = json["score"].AsInt;

            JSONArray bestScoreArray = json["BestScores"].AsArray;
            bestScores.Clear();

            foreach (JSONNode bestScoreNode in bestScoreArray.Children)
            {
                JSONObject bestScoreObject = bestScoreNode.AsObject;
                if (bestScoreObject == null)
                    continue;
                // JSON nodes convert implicitly to string and int here. Dictionary.Add throws on a
                // repeated rankId; ToJSON writes each key once, so its own output reloads cleanly.
                bestScores.Add(bestScoreObject["rankId"], bestScoreObject["score"]);
            }
        }

        public override JSONObject ToJSON()
        {
            var json = new JSONObject
            {
                {"score", _score}
            };
            var bestScoreArray = new JSONArray();
            foreach (var bestScoreData in bestScores)
            {
                var bestScore = new JSONObject
                {
                    {"rankId", bestScoreData.Key},
                    {"score", bestScoreData.Value}
                };
                bestScoreArray.Add(bestScore);
            }

            json.Add("BestScores", bestScoreArray);
            return json;
        }

        /// <summary>
        /// Overwrites whatever was stored, even a higher value: SetBestScore(50) then
        /// SetBestScore(30) leaves 30 for "default".
        /// </summary>
        public void SetBestScore(int score, string rankId = "default")
        {
            if (bestScores.ContainsKey(rankId))
                bestScores.Remove(rankId);
            bestScores.Add(rankId, score);
        }

        public int GetBestScore(string rankId = "default")
        {
            // Unknown rank ids read as 0.
            return !bestScores.ContainsKey(rankId) ? 0 : bestScores[rankId];
        }

        public override void Reset()
        {
            base.Reset();
            _score = 0;
            bestScores = new Dictionary<string, int>();
        }
    }
}
