/*
 * Ghost difficulty caps with implicit values 0 to 4, Beginner first and Any last.
 */
using UnityEngine;

/// <summary> Defines the max. difficulty a ghost can have. Higher difficulty ghosts might not be shown, based on the player lvl. </summary>
public enum GhostDifficulty
{
    Beginner,
    Amateur,
    Good,
    Pro,
    Any,
}
