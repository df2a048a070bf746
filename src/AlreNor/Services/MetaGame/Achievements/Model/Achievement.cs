/*
 * One achievement: its name, the user's value and its thresholds sorted by value. A threshold the
 * value reaches gets an action token, which makes it complete (claimable) until a claim clears it.
 * Each achievement is cached on its own under ACHIEVEMENTS[_ADMIN]_<id>.
 */
using System;
using System.Collections.Generic;
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Cache;
using AlreNor.Tools.Extensions;

namespace AlreNor.Services.MetaGame.Achievements.Model
{
    public class Achievement : JSONBasedClass
    {
        public Achievement()
        {
            Thresholds = new List<AchievementThreshold>();
        }

        public Achievement(JSONObject json, string id, bool sortThresholds) : this()
        {
            Init(json, id);
            if (sortThresholds) Thresholds.Sort();
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public int UserValue { get; private set; }
        public List<AchievementThreshold> Thresholds { get; private set; }
        /// <summary>The user value before the last UpdateUserValueAndCheckReward: the thresholds above it were passed by that update.</summary>
        internal int PreviousUserValue { get; private set; }

        public override void Init(JSONObject json)
        {
            Init(json, null);
        }

        public override void Init(JSONObject json, string id)
        {
            Id = id ?? json["id"];
            Name = json["name"];
            UserValue = PreviousUserValue = json["user_value"];
            Thresholds = json["thresholds"].AsArray.ConvertIntoList<AchievementThreshold>() ?? new List<AchievementThreshold>();
            foreach (AchievementThreshold threshold in Thresholds) threshold.Achievement = this;
        }

        public override JSONObject ToJSON()
        {
            return new JSONObject
            {
                {"id", Id},
                {"name", Name},
                {"user_value", UserValue},
                {"thresholds", Thresholds.ConvertIntoJSONArray()}
            };
        }

        /// <summary>
        /// The first claimable threshold, else the first one not reached yet, else the last one (null when there is none).
        /// </summary>
        public AchievementThreshold GetNextThreshold()
        {
            return Thresholds.Find(t => t.IsComplete) ?? Thresholds.Find(t => t.ThresholdValue > UserValue)
                ?? (Thresholds.Count > 0 ? Thresholds[Thresholds.Count - 1] : null);
        }

        /// <summary>
        /// Takes the definitions of other; with keepUserData the user value and the action tokens stay, otherwise other's are taken.
        /// </summary>
        public bool Update(Achievement other, bool keepUserData)
        {
            if (other == null) return false;
            List<AchievementThreshold> thresholds = other.Thresholds;
            for (int i = 0; i < thresholds.Count; i++)
            {
                AchievementThreshold source = keepUserData ? (i < Thresholds.Count ? Thresholds[i] : null) : thresholds[i];
                string actionId = source?.ActionId, actionToken = source?.ActionToken;
                thresholds[i].ClearActionToken();
                if (actionToken != null) thresholds[i].RegisterActionToken(actionId, actionToken);
                thresholds[i].Achievement = this;
            }
            Name = other.Name;
            Thresholds = thresholds;
            if (!keepUserData) UserValue = other.UserValue;
            return true;
        }

        /// <summary>
        /// Sets the user value and gives an action token to each threshold it reaches for the first time, or with fromScratch
        /// to every threshold at or under it. Returns true when a threshold is claimable.
        /// </summary>
        public bool UpdateUserValueAndCheckReward(int value, bool fromScratch)
        {
            int previous = PreviousUserValue = UserValue;
            UserValue = value;
            for (int i = 0; i < Thresholds.Count; i++)
            {
                AchievementThreshold threshold = Thresholds[i];
                if (threshold.ActionToken == null && value >= threshold.ThresholdValue && (fromScratch || previous < threshold.ThresholdValue))
                {
                    RegisterActionToken("achievement_" + Id + "_" + i, Guid.NewGuid().ToString("N"), i);
                }
            }
            return Thresholds.Exists(t => t.IsComplete);
        }

        public void RegisterActionToken(string actionId, string token, int thresholdIndex)
        {
            if (thresholdIndex < 0 || thresholdIndex >= Thresholds.Count) return;
            Thresholds[thresholdIndex].RegisterActionToken(actionId, token);
        }

        public void Save(bool isAdmin = false)
        {
            string cacheKey = (isAdmin ? AchievementsCatalogue.ADMIN_CACHE_KEY : AchievementsCatalogue.CACHE_KEY) + "_" + Id;
            DataCache.CacheOne(cacheKey, this);
        }
    }
}
