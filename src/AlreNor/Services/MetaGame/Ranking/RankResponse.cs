/*
 * Maps a leaderboard reply between JSON and objects. RankResponse reads a list of UserRank entries
 * from "ranks" and the caller's own entry from "my_rank", and writes both back the same way.
 * UserRank extends User with best score, rank and board id fields, and paging is left to the base
 * class.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using System;
using System.Collections.Generic;
using JSONNode = AlreNor.Libs.JSON.JSONNode;

namespace AlreNor.Services.MetaGame.Ranking {
    public class RankResponse : APIResponse {
        public RankResponse() : base() {
        }

        public List<UserRank> Ranks { get; private set; }
        public UserRank MyRank { get; private set; }


        public override void Init(JSONObject json) {
            base.Init(json);

            this.Ranks = json["ranks"].AsArray.ConvertIntoList<UserRank>();
            this.MyRank = json["my_rank"].AsObject.ConvertInto<UserRank>();
        }

        public override JSONObject ToJSON() {
            var json = base.ToJSON();

            json.Add("ranks", this.Ranks.ConvertIntoJSONArray());
            // The player's own entry is serialized with ToJSONSecure, unlike the entries in the
            // ranks list.
            json.Add("my_rank", MyRank.ToJSONSecure());

            return json;
        }

        public override string GetPageIndex(string pageIndexKey = "") {
            return base.GetPageIndex(pageIndexKey);
        }
    }

    public class UserRank : User {
        public UserRank() : base() {

        }

        /// <summary>
        /// Goes straight to Init, so every field, including the User base ones, comes from the
        /// given JSON.
        /// </summary>
        public UserRank(JSONObject json) {
            this.Init(json);
        }

        public int BestScore { get; private set; }
        public int Rank { get; private set; }
        public string RankId { get; private set; }

        /// <summary>
        /// Shifts the integer score down by nbDigits decimal places: BestScore 12345 with the
        /// default 3 gives 12.345, and nbDigits 0 returns it unchanged.
        /// </summary>
        public double ScoreDouble(int nbDigits = 3) {
            double score = this.BestScore;
            score /= Math.Pow(10, nbDigits);
            return score;
        }


        public override void Init(JSONObject json) {
            base.Init(json);
            this.BestScore = (int)json["best_score"];
            this.Rank = (int)json["rank"];
            this.RankId = (string)json["rank_id"];
        }

        public override JSONObject ToJSON() {
            var json = base.ToJSON();

            json.Accumulate("best_score", this.BestScore)
                .Accumulate("rank", this.Rank)
                .Accumulate("rank_id", this.RankId);

            return json;
        }
    }
}
