/*
 * Spawn law that follows a fixed script per stage. It finds the LevelDefinition covering the
 * requested level, takes the entry at the requested pattern position, and asks the picker for a
 * specific pattern or a random one by difficulty. A debug setting can force the level index.
 */
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    [Serializable]
    public class StageLaw : ISpawnLaw
    {
        [SerializeField]
        internal List<LevelDefinition> LevelDefinitions;

        [SerializeField]
        internal DebugLevel DebugLevel;

        /// <summary>
        /// Outside debug mode, both LEVEL_KEY and PATTERN_KEY must be present as ints, or the
        /// promise is rejected.
        /// </summary>
        public IPromise<PatternController> GetRandomPattern(IPatternPicker patternPicker, Dictionary<string, object> parameters,
            PatternController last = null) {
            if (parameters == null) {
                parameters = new Dictionary<string, object>();
            }
            if (!DebugLevel.IsActive) {
                if (!parameters.ContainsKey(PatternSpawnerManager.LEVEL_KEY)) {
                    return Promise<PatternController>.Rejected(new System.Exception("No parameter level found."));
                }

                if (!parameters.ContainsKey(PatternSpawnerManager.PATTERN_KEY)) {
                    return Promise<PatternController>.Rejected(new System.Exception("No parameter pattern found."));
                }
            }

            int level = (int)parameters[PatternSpawnerManager.LEVEL_KEY];
            int patternNumber = (int)parameters[PatternSpawnerManager.PATTERN_KEY];

            // A pattern position past the end is clamped to the last entry. For example, with 5
            // entries, position 7 uses entry 4.
            List<PatternSelection> patterns = GetCurrentLevelDefinition(level).Patterns;
            if (patternNumber >= patterns.Count)
                patternNumber = patterns.Count - 1;

            PatternSelection patternSelected = patterns[patternNumber];

            Dictionary<string, object> newParameters = new Dictionary<string, object> {
                { PatternSpawnerManager.DIFFICULTY_KEY, patternSelected.Difficulty },
                { PatternSpawnerManager.INDEX_KEY, patternSelected.Index }
            };
            if (patternSelected.IsFullyRandom) {
                // Random.Range with ints excludes the upper bound. With 6 level definitions, the
                // difficulty is drawn from 3 to 5.
                newParameters[PatternSpawnerManager.DIFFICULTY_KEY] = UnityEngine.Random.Range(3, LevelDefinitions.Count);
            }
            // A specific pattern by difficulty and index is requested only when neither random
            // flag is set. Otherwise the picker chooses randomly and also receives the last
            // spawned pattern.
            return !patternSelected.IsRandomIndex && !patternSelected.IsFullyRandom ? patternPicker.GetSpecificPattern(newParameters)
                : patternPicker.GetRandomPattern(newParameters, last);
        }

        // Used to cycle the patterns in application.
        public int GetLengthOfLevel(int level) {
            return GetCurrentLevelDefinition(level).Patterns.Count;
        }

        /// <summary>
        /// The debug index overrides the argument, and negative indexes become 0. Definitions are
        /// scanned in list order, and the first whose range covers the index is returned. If none
        /// covers it, the one with the highest ToStage is returned, the first on ties. With ranges
        /// 0 to 4 and 5 to 9, index 12 yields the second. An empty list yields null.
        /// </summary>
        internal LevelDefinition GetCurrentLevelDefinition(int levelIndex) {
            LevelDefinition max = null; // Save the max value reached by a level in case the application shows something that no level could handle.
            if (DebugLevel.IsActive)
                levelIndex = DebugLevel.LevelIndex;
            if (levelIndex < 0)
                levelIndex = 0;

            foreach (LevelDefinition level in LevelDefinitions) {
                if (level.IsInRange(levelIndex)) {
                    return level;
                }

                if (max == null || max < level) {
                    max = level;
                }
            }

            return max;
        }
    }

    [System.Serializable]
    internal class LevelDefinition
    {
        [SerializeField, Tooltip("Inclusive number")]
        internal int FromStage;
        [SerializeField, Tooltip("Inclusive number")]
        internal int ToStage;

        [SerializeField]
        internal List<PatternSelection> Patterns;

        internal bool IsInRange(int StageIndex) {
            return FromStage <= StageIndex && StageIndex <= ToStage;
        }

        /// <summary>
        /// The comparison operators look only at ToStage. They are used to find the
        /// furthest-reaching definition.
        /// </summary>
        public static bool operator >(LevelDefinition a, LevelDefinition b) {
            return a.ToStage > b.ToStage;
        }

        public static bool operator <(LevelDefinition a, LevelDefinition b) {
            return a.ToStage < b.ToStage;
        }
    }

    [System.Serializable]
    internal class PatternSelection
    {
        [SerializeField]
        internal bool IsFullyRandom;
        [SerializeField]
        internal int Difficulty;
        [SerializeField]
        internal bool IsRandomIndex;
        [SerializeField]
        internal int Index;
    }

    [Serializable]
    internal class DebugLevel
    {
        [SerializeField]
        internal bool IsActive;

        [SerializeField]
        internal int LevelIndex;
    }
}
