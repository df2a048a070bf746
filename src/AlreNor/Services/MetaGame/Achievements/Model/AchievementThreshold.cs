/*
 * Models one step of an achievement: the value to reach, its xp, an optional description and
 * prize, and an action id and token pair that makes it claimable. Progress comes from the owning
 * Achievement, which Init does not set and must be assigned from outside; without it progress is
 * 0. Thresholds sort by ascending ThresholdValue.
 */
using System;
using AlreNor.Libs.JSON;
using AlreNor.Services.MetaGame.Shop;
using AlreNor.Services.UI.Model;
using AlreNor.Tools.Extensions;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    public class AchievementThreshold : JSONBasedClass, IProgressor, IComparable<AchievementThreshold>
    {
        public AchievementThreshold() { }
        
        public int Xp { get; private set; }
        public string Description { get; private set; }
        public int ThresholdValue { get; private set; }
        public string ActionId { get; private set; }
        public string ActionToken { get; private set; }

        public ShopProductRef Prize { get; set; }
        public Achievement Achievement { get; set; }

        public override void Init(JSONObject json)
        {
            Xp = json["xp"];
            if (json.Has("description")) Description = json["description"];
            ThresholdValue = json["value"];

            // The nested actionToken object supplies both ActionId and ActionToken; ToJSON writes
            // it back only when both are set.
            if (json.Has("actionToken"))
            {
                ActionId = json["actionToken"]["action_id"];
                ActionToken = json["actionToken"]["action_token"];
            }
            
            if (!json.Has("prize")) return;

            Prize = json["prize"].AsObject.ConvertInto<ShopProductRef>();
        }

        public override JSONObject ToJSON()
        {
            JSONObject json = new JSONObject
            {
                {"xp",          Xp},
                {"description", Description},
                {"value",       ThresholdValue},
                {"prize",       Prize}
            };

            if (ActionId != null && ActionToken != null)
            {
                JSONObject actionToken = new JSONObject
                {
                    {"action_id", ActionId},
                    {"action_token", ActionToken}
                };
            
                json.Add("actionToken", actionToken);
            }
            
            return json;
        }

        #region IProgressor

            public int Progress => Achievement == null ? 0 : Achievement.UserValue;
            public int Max => ThresholdValue;
            /// <summary>
            /// Capped at 1: with Max 10, progress 4 gives 0.4 and progress 15 gives 1.
            /// </summary>
            public float Ratio => Mathf.Min(1, (float)Progress / (float)Max);
            /// <summary>
            /// Reaching the value is not enough, because a token must also be registered;
            /// ClearActionToken makes the threshold incomplete again and leaves ActionId set.
            /// </summary>
            public bool IsComplete => Progress >= Max && ActionToken != null;

        #endregion

        public void ClearActionToken()
        {
            ActionToken = null;
        }

        public void RegisterActionToken(string actionId, string actionToken)
        {
            ActionId = actionId;
            ActionToken = actionToken;
        }


        /// <summary>
        /// Returns a negative, zero or positive difference, so List.Sort orders thresholds from the
        /// lowest value to the highest.
        /// </summary>
        public int CompareTo(AchievementThreshold otherThreshold)
        {
            return ThresholdValue - otherThreshold.ThresholdValue;
        }
    }
}
