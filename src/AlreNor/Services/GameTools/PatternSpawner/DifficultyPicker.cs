/*
 * Chooses and places level patterns by difficulty, and adds flag helpers for HeightPosition.
 * GetRandomPattern finds the list whose Tag equals the requested difficulty. It tries that list's
 * patterns in shuffled order until one's entry positions share a flag with the previous pattern's
 * exit positions, writes that index into the parameters dictionary and hands off to
 * GetSpecificPattern. GetSpecificPattern reads difficulty and index back from the dictionary, or
 * from DebugPattern when it is active. It then spawns the pattern, places it at OldEnd and stores
 * the new end point, so successive patterns chain end to end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlreNor.Tools.Extensions;
using Sirenix.OdinInspector;
using UnityEngine;
using RSG;
using PatternSpawner = AlreNor.Services.GameTools.PatternSpawner;

public static class HeightPositionsExtension {
    /// <summary>
    /// Splits a flags value into its single set bits among the seven values 1 through 64, lowest
    /// first; for example 5 yields [1, 4] and 0 yields an empty list, and bits above 64 are
    /// ignored.
    /// </summary>
    public static List<PatternSpawner.HeightPosition> getTypes(this PatternSpawner.HeightPosition type) {
        var list = new List<PatternSpawner.HeightPosition>();
        var val = (int) type;
        
        foreach (var t in new List<int> {
            1,2,4,8,16,32,64
        }) {
            // Test if contains the flesh
            if ((val & t) != 0) list.Add((PatternSpawner.HeightPosition) t);
        }

        return list;
    }
    
    /// <summary>
    /// True when the two values share at least one set bit, e.g. 3 and 6 share 2.
    /// </summary>
    public static bool contains(this PatternSpawner.HeightPosition type, PatternSpawner.HeightPosition target) {
        return ((type & target) != 0);
    }
    

    /// <summary>
    /// True when any single low flag of type is also set in target, so a type with none of the
    /// seven low bits set never matches.
    /// </summary>
    public static bool matches(this PatternSpawner.HeightPosition type, PatternSpawner.HeightPosition target) {
        var elements = getTypes(type);

        foreach (var e in elements) {
            if (contains(target, e)) return true;
        }

        return false;
    }

    /// <summary>
    /// Joins each flag's enum name with ", ", giving an empty string when none of the seven low
    /// bits is set.
    /// </summary>
    public static string GetString(this PatternSpawner.HeightPosition type) {
        var finalString = string.Empty;
        var list = getTypes(type);

        for (var i = 0; i < list.Count; i++) {
            finalString += list[i];
            if (i < list.Count-1) finalString += ", ";
        }

        return finalString;
    }
}

namespace AlreNor.Services.GameTools.PatternSpawner {
    [Serializable]
    public class DifficultyPicker : IPatternPicker {
        /// <summary>
        /// Transform the next spawned pattern is placed at; null places it at the world origin, and
        /// each spawn overwrites it with that pattern's end point.
        /// </summary>
        [SerializeField] internal Transform OldEnd;
        /// <summary>
        /// Pattern lists matched by their Tag against the difficulty value.
        /// </summary>
        [SerializeField] internal List<PatternControllerLevelList> Difficulties;
        /// <summary>
        /// When active, its difficulty tag and pattern index replace the values from the parameters
        /// dictionary.
        /// </summary>
        [SerializeField] internal DebugPatternSelection DebugPattern;

        public IPromise<PatternController> GetRandomPattern(Dictionary<string, object> parameters, PatternController last = null) {
            // A missing difficulty key only matters outside debug mode, where the dictionary is
            // the source of the tag.
            if (!DebugPattern.IsActive && !parameters.ContainsKey(PatternSpawnerManager.DIFFICULTY_KEY))
                return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.DIFFICULTY_KEY + " key founded."));
            var difficulty = DebugPattern.IsActive ? DebugPattern.DifficultyTag : (int) parameters[PatternSpawnerManager.DIFFICULTY_KEY];

            PatternControllerLevelList selectedList = null;
            // If several lists share the tag, the last one wins here, whereas GetSpecificPattern
            // uses the first.
            foreach (var diff in Difficulties) {
                if (diff.Tag == difficulty) selectedList = diff;
            }
            if (selectedList == null)
                return Promise<PatternController>.Rejected(new SystemException("No difficulty level founded for difficulty : " + difficulty));

            // To avoid not to have correct pattern, we build what the last entryPositions could be.
            var entryPositions = (last == null) ? (HeightPosition) 7 : last.exitPositions;

            // Then we shuffle all the index to select a new pattern the pick the best one
            var randomPattern = new HeightPosition();
            // Indices 0 to nbPatterns-1 in random order, so each pattern is tried at most once.
            var indexList = new List<int>();
            for (var j = 0; j < selectedList.nbPatterns; j++) {
                indexList.Add(j);
            }
            Extensions.Shuffle(indexList);

            // Loop until the last position is mateching with the entry position of a pattern. (=> Perfect Match)
            // Or we exhausted the pattern list (=> Best Match)
            var i = 0;
            // Each pass overwrites INDEX_KEY with the candidate index, removing the old entry
            // first because Dictionary.Add throws on an existing key. The loop stops at the first
            // candidate whose entry positions share a flag with the previous exit positions, or
            // after every index is tried, leaving the last tried index in the dictionary. With no
            // previous pattern the wanted entry is flags 1, 2 and 4 combined (7).
            do {
                if (parameters.ContainsKey(PatternSpawnerManager.INDEX_KEY))
                    parameters.Remove(PatternSpawnerManager.INDEX_KEY);
                // Get the new index.
                var pickedIndex = indexList[i];
                parameters.Add(PatternSpawnerManager.INDEX_KEY, pickedIndex);
                // Only the entry positions are read here; spawning happens in GetSpecificPattern.
                var selectedPattern = selectedList.GetSpecificPattern(pickedIndex);
                randomPattern = selectedPattern.entryPositions;
                // if the exit positions of the last is in the list of the picked pattern
                // we stop the decision algorithm and use this pattern.
                i++;
            } while (!randomPattern.matches(entryPositions) && (i < indexList.Count));
            // Resolves through the normal path using the INDEX_KEY just written; in debug mode
            // that path uses DebugPattern.PatternIndex instead.
            return GetSpecificPattern(parameters);
        }

        /// <summary>
        /// Resolves with the spawned, placed pattern, or rejects when a key, the difficulty list or
        /// the pattern is missing.
        /// </summary>
        public IPromise<PatternController> GetSpecificPattern(Dictionary<string, object> parameters) {
            if (!DebugPattern.IsActive) {
                if (!parameters.ContainsKey(PatternSpawnerManager.DIFFICULTY_KEY))
                    return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.DIFFICULTY_KEY + " key founded."));
                if (!parameters.ContainsKey(PatternSpawnerManager.INDEX_KEY))
                    return Promise<PatternController>.Rejected(new SystemException("No " + PatternSpawnerManager.INDEX_KEY + " key founded."));
            }


            // Get the difficulty
            var difficulty = DebugPattern.IsActive ? DebugPattern.DifficultyTag : (int) parameters[PatternSpawnerManager.DIFFICULTY_KEY];
            var index = DebugPattern.IsActive ? DebugPattern.PatternIndex : (int) parameters[PatternSpawnerManager.INDEX_KEY];

            PatternController selectedPattern = null;

            // Only the first list whose Tag matches is used, since the method returns inside the
            // loop.
            foreach (var thisDifficulty in Difficulties) {
                if (thisDifficulty.Tag != difficulty) continue;
                var nbRetry = 0;

                // Up to 10 attempts with the same index; a null from CheckBeforeSpawn counts as a
                // failed attempt, and an out-of-range index yields null every time and ends in
                // rejection.
                do {
                    selectedPattern = thisDifficulty.GetSpecificPattern(index);
                    if (selectedPattern != null)
                        selectedPattern = selectedPattern.CheckBeforeSpawn();
                    nbRetry++;
                } while (selectedPattern == null && nbRetry < 10);

                if (selectedPattern == null) {
                    return Promise<PatternController>.Rejected(new SystemException("No Pattern founded for difficulty : " + difficulty + " or index : " + index));
                }

                // spawn
                selectedPattern.Spawn();
                // Position it.
                selectedPattern.transform.position = (OldEnd == null) ? Vector3.zero : OldEnd.position;

                // Set the next end point.
                OldEnd = selectedPattern.GetEndPoint();
                // By now the pattern was spawned, moved to the previous end point (or the origin),
                // and OldEnd moved to its end point so the next pattern attaches there.
                return Promise<PatternController>.Resolved(selectedPattern);
            }

            // Reached only when no list has the requested tag.
            return Promise<PatternController>.Rejected(new SystemException("No difficulty level founded for difficulty : " + difficulty));
        }


    }

    /// <summary>
    /// Groups the patterns available for one difficulty Tag.
    /// </summary>
    [Serializable]
    internal class PatternControllerLevelList {
        [SerializeField] internal int Tag;
        [SerializeField] internal List<PatternController> Patterns;

        public int nbPatterns => Patterns.Count;

        internal PatternController GetRandomPattern() {
            return (Patterns.Count == 0) ? null : Patterns.GetRandomElement();
        }

        internal PatternController GetSpecificPattern(int index) {
            // Out-of-range indices give null rather than throwing; with 3 patterns, both 3 and -1
            // return null.
            if (Patterns.Count - 1 < index || index < 0) return null;
            return Patterns[index];
        }


        /// <summary>
        /// Random.Range with int bounds excludes the upper bound, so the result runs from 0 to
        /// Count-1.
        /// </summary>
        internal int GetRandomIndex() {
            return UnityEngine.Random.Range(0, Patterns.Count);
        }
    }

    /// <summary>
    /// Inspector override read by both picker methods while IsActive is set.
    /// </summary>
    [Serializable]
    internal class DebugPatternSelection {
        [SerializeField] internal bool IsActive;
        [SerializeField] internal int DifficultyTag;
        [SerializeField] internal int PatternIndex;
    }
}
