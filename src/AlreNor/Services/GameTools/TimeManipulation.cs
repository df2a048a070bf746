/*
 * Sets Unity's time scale and scales the fixed physics step from 0.02 seconds to match.
 */
using UnityEngine;

namespace AlreNor.Services.GameTools
{
    public static class TimeManipulation
    {
        public static void SetTimeScale(float timeScale)
        {
            Time.timeScale = timeScale;
            Time.fixedDeltaTime = 0.02F * timeScale;
        }
    }
}
