/*
 * Spawn law that maps a score to a difficulty band and draws a weighted random difficulty within
 * it. It hands that difficulty, plus any position parameter, to the picker. A debug setting can
 * replace the incoming score with a fixed one.
 */
using AlreNor.Tools.Extensions;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    [Serializable]
    public class ScoreLaw : ISpawnLaw
    {
        [SerializeField]
        internal List<ProbabilitiesDefinition> DifficultyLevels;
        [SerializeField]
        internal DebugProbability DebugProbability;

        /// <summary>
        /// Without debug mode, the parameters must hold a float under SCORE_KEY. Only the
        /// difficulty and an optional position reach the picker. The last pattern is not forwarded.
        /// </summary>
        public IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker, Dictionary<string, object> parameters,
        PatternController last = null) {
            if (!DebugProbability.IsActive && !parameters.ContainsKey(PatternSpawnerManager.SCORE_KEY)) {
                return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.SCORE_KEY + " founded in parameters."));
            }

            float score = (float)parameters[PatternSpawnerManager.SCORE_KEY];
            if (DebugProbability.IsActive)
                score = DebugProbability.DebugScore;
            int difficulty = GetRandomDifficulty(score);

            Dictionary<string, object> newParameters = new Dictionary<string, object> {
                { PatternSpawnerManager.DIFFICULTY_KEY, difficulty }
            };

            // Copy useless parameters
            if (parameters.ContainsKey(PatternSpawnerManager.POSITION_KEY)) {
                newParameters.Add(PatternSpawnerManager.POSITION_KEY, parameters[PatternSpawnerManager.POSITION_KEY]);
            }
            return patternPicker.GetRandomPattern(newParameters);
        }

        /// <summary>
        /// A single band is used whatever the value. Otherwise bands are checked in list order, and
        /// the first whose MaxValue is above the value wins. With bands capped at 100 and 200, a
        /// score of 150 takes the second band. A score of 200 or more matches none and gives 0.
        /// </summary>
        internal int GetRandomDifficulty(float value) {
            if (DifficultyLevels.Count == 1) {
                return DifficultyLevels[0].GetRandomDifficulty();
            }

            foreach (ProbabilitiesDefinition difficulty in DifficultyLevels) {
                if (value < difficulty.MaxValue) {
                    return difficulty.GetRandomDifficulty();
                }
            }
            return 0;
        }
    }

    [Serializable]
    internal class ProbabilitiesDefinition
    {
        [SerializeField]
        internal float MaxValue;
        [SerializeField]
        internal List<ProbabiltyDefinition> Probabilities;

        /// <summary>
        /// The draw is an integer from 0 to totalWeight inclusive, and each weight is then
        /// subtracted in turn. With weights 2 and 3, draws 0 to 2 pick the first entry and draws 3
        /// to 5 pick the second. An empty list returns 0.
        /// </summary>
        internal int GetRandomDifficulty() {
            int totalWeight = 0;
            foreach (ProbabiltyDefinition probability in Probabilities) {
                totalWeight += probability.Weight;
            }

            int randomValue = UnityEngine.Random.Range(0, totalWeight + 1);
            foreach (ProbabiltyDefinition probability in Probabilities) {
                randomValue -= probability.Weight;
                if (randomValue <= 0) {
                    return probability.Difficulty;
                }
            }

            return 0;
        }
    }

    [Serializable]
    internal class ProbabiltyDefinition
    {
        [SerializeField]
        internal int Difficulty;
        [SerializeField]
        internal int Weight;
    }

    [Serializable]
    internal class DebugProbability
    {
        [SerializeField]
        internal bool IsActive;

        [SerializeField]
        internal float DebugScore;
    }
}
