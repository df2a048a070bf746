/*
 * Carries one clip's settings for the mixer: the target and whether to add or remove it. It also
 * labels the clip in the timeline by that action.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

[Serializable]
public class PC2DAddOrRemoveCameraTargetBehaviour : PlayableBehaviour
{
    public Transform cameraTarget;
    public PC2DAddOrRemoveCameraTarget action;

    public TimelineClip ClipReference { get; set; }
    /// <summary>
    /// Reads the clip's start in seconds. ClipReference must already be set by the clip asset, or
    /// this throws.
    /// </summary>
    public float ClipStartTime { get { return (float)ClipReference.start; } }

    public override void OnGraphStart(Playable playable)
    {
        ClipReference.displayName = action == PC2DAddOrRemoveCameraTarget.Add ? "Add Camera Target" : "Remove Camera Target";

        base.OnGraphStart(playable);
    }
}
