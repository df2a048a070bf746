/*
 * Chooses and spawns level patterns by combining a pattern picker with a spawn law. Both are
 * selected from inspector enums. The law turns request parameters into a difficulty or index, the
 * picker returns the pattern, and every result is appended to spawnedPatterns. SpawnLevel chains
 * these calls so each pattern of a level is requested only after the previous one resolved. Reset
 * despawns everything and clears the picker's previous end point.
 */
using AlreNor.Tools.Extensions;
using RSG;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AlreNor.Services.GameTools.PatternSpawner
{
    public class PatternSpawnerManager : MonoBehaviour
    {
        /// <summary>
        /// Keys shared with the laws for the parameter dictionaries passed between manager, law and
        /// picker.
        /// </summary>
        public static string DIFFICULTY_KEY = "difficulty";
        public static string POSITION_KEY = "position";
        public static string SCORE_KEY = "score";
        public static string INDEX_KEY = "index";
        public static string LEVEL_KEY = "level";
        public static string PATTERN_KEY = "pattern";

        [SerializeField]
        internal PICKER_TYPE selectionType;

        // Pickers
        [SerializeField]
        internal DifficultyPicker DifficultyPicker;

        // Laws
        [SerializeField]
        internal LAW_TYPE selectedLaw;
        [SerializeField]
        internal ScoreLaw firstLaw;
        [SerializeField]
        internal StageLaw secondLaw;

        private List<PatternController> spawnedPatterns = new List<PatternController>();

        public List<PatternController> SpawnedPatterns => spawnedPatterns;

        /// <summary>
        /// Rejects at once when the selected enum has no matching picker or law. Currently
        /// DIFFICULTY is the only picker case, and only RANDOM_PROBA and LEVEL map to a law. The
        /// last spawned pattern is passed to the law, which may forward it to the picker.
        /// </summary>
        public IPromise<PatternController> SpawnPattern(Dictionary<string, object> parameters) {
            IPatternPicker patternPicker = null;
            ISpawnLaw spawnerLaw = null;

            switch (selectionType) {
                case PICKER_TYPE.DIFFICULTY:
                    patternPicker = DifficultyPicker;
                    break;
            }
            if (patternPicker == null) {
                return Promise<PatternController>.Rejected(new SystemException("No picker was founded for " + selectionType));
            }
            switch (selectedLaw) {
                case LAW_TYPE.RANDOM_PROBA:
                    spawnerLaw = firstLaw;
                    break;
                case LAW_TYPE.LEVEL:
                    spawnerLaw = secondLaw;
                    break;
            }
            if (spawnerLaw == null) {
                return Promise<PatternController>.Rejected(new SystemException("No law was founded for " + selectedLaw));
            }

            // The list is updated under a lock because the promise continuation may run on another
            // thread.
            return spawnerLaw.GetRandomPattern(patternPicker, parameters, spawnedPatterns.Last()).Then(pattern => {
                lock (spawnedPatterns) {
                    spawnedPatterns.Add(pattern);
                }
                return pattern;
            });
        }

        /// <summary>
        /// Patterns are requested one at a time through a recursive action. For example, a level of
        /// 3 patterns issues pattern 0, then 1 after 0 resolves, then 2, and resolves true when i
        /// reaches 3. A level with no patterns resolves immediately. The first failure rejects the
        /// promise and stops the chain.
        /// </summary>
        public IPromise<bool> SpawnLevel(int level, Vector2 position = default) {
            int nbPatterns = secondLaw.GetLengthOfLevel(level);
            int i = 0;
            Promise<bool> prm = new Promise<bool>();

            System.Action spawnNextPattern = null;
            spawnNextPattern = () => {
                if (i >= nbPatterns) {
                    prm.Resolve(true);
                    return;
                }

                Dictionary<string, object> parameters = new Dictionary<string, object> {
                    [LEVEL_KEY] = level, [PATTERN_KEY] = i
                };
                _ = SpawnPattern(parameters)
                .ThenInMainThread((PatternController p) => {
                    i++;
                    spawnNextPattern();
                }).Catch(err => {
                    prm.Reject(err);
                });
            };
            spawnNextPattern();

            return prm;
        }

        /// <summary>
        /// Only valid with the LEVEL law, since only StageLaw knows level lengths. Any other law
        /// throws.
        /// </summary>
        public int GetLengthOfStage(int level) {
            if (selectedLaw == LAW_TYPE.LEVEL) {
                return secondLaw.GetLengthOfLevel(level);
            }
            throw new SystemException("No.");
        }

        public Vector3 GetOldEndPosition() => DifficultyPicker.OldEnd.position;

        public void SetOldEndPosition(Transform initSpawnTransf) => DifficultyPicker.OldEnd = initSpawnTransf;

        /// <summary>
        /// Every tracked pattern is despawned and destroyed before the list is cleared. The
        /// picker's old end is then reset to null.
        /// </summary>
        public void Reset() {
            lock (spawnedPatterns) {
                foreach (PatternController p in spawnedPatterns) {
                    p.Despawn();
                }
                spawnedPatterns.Clear();
            }
            SetOldEndPosition(null);
        }
    }

    [System.Serializable]
    internal class PatternTransformDefinition
    {
        [SerializeField]
        internal int difficulty;
        [SerializeField]
        internal List<PatternController> patterns;
    }
}
