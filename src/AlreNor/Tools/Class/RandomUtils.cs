/*
 * Returns true with roughly the given probability; a rate of 1 or more always returns true.
 */
using UnityEngine;

namespace AlreNor.Tools.Class {
    public static class RandomUtils {
        public static bool RandomBool(float successRate = 0.5f) {
            return Random.Range(0f, 1f) <= successRate;
        }
    }
}
