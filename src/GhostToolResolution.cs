/*
 * Five resolution levels, numbered 0 for VeryLow up to 4 for VeryHigh.
 */
using UnityEngine;

public enum GhostToolResolution
{
    VeryLow,
    Low,
    Medium,
    High,
    VeryHigh,
}
