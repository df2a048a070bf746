/*
 * The rest of RaceGhostsManager: the bounce that the player's spawn point plays at each step of the
 * race countdown (3, 2, 1, GO).
 */
using UnityEngine;
using static AlreNor.Services.GameTools.Easings;

public partial class RaceGhostsManager
{
    /// <summary>
    /// The spawn point grows by a third at once and eases back to its size in a quarter second.
    /// </summary>
    private void BouncePlayerSpawn(Transform playerSpawn)
    {
        1.33f.CountTo(1f, 0.25f, val =>
        {
            if (playerSpawn != null) playerSpawn.SetScale(val);
        }, null, EasingFunctions.SineEaseInOut);
    }
}
