/*
 * Unlock kinds take implicit values 0 to 4, Premium being 4, while None is -1.
 */
using UnityEngine;

public enum SkinType
{
    Rewarded,
    Levels,
    Challenges,
    Race,
    Premium,

    //don't change this! is used by ui elements
    None = -1, //AND skin lists just contain REWARDED to INDEX 4 - none is not in there
}
