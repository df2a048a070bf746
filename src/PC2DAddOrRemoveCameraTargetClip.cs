/*
 * Timeline clip asset that builds one behaviour per clip from the template. It resolves the scene
 * Transform through the director's bindings and passes on the TimelineClip that the track assigned
 * to this asset.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using UnityEngine.UI;

[Serializable]
public class PC2DAddOrRemoveCameraTargetClip : PlayableAsset, ITimelineClipAsset
{
    public ExposedReference<Transform> cameraTarget;
    public PC2DAddOrRemoveCameraTargetBehaviour template = new PC2DAddOrRemoveCameraTargetBehaviour();

    public TimelineClip ClipReference { get; set; }

    /// <summary>
    /// No clip capabilities such as blending, looping or extrapolation are offered.
    /// </summary>
    public ClipCaps clipCaps { get { return ClipCaps.None; } }

    public override Playable CreatePlayable(PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<PC2DAddOrRemoveCameraTargetBehaviour>.Create(graph, template);

        var behaviour = playable.GetBehaviour();
        // Hands over the TimelineClip set by the track's CreateTrackMixer, so the behaviour can
        // read its start and name the clip.
        behaviour.ClipReference = ClipReference;
        behaviour.cameraTarget = cameraTarget.Resolve(graph.GetResolver());

        return playable;
    }
}
