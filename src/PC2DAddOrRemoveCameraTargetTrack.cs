/*
 * Timeline track that accepts only add-or-remove camera target clips and mixes them with the mixer
 * behaviour, giving it one input per clip.
 */
using Com.LuisPedroFonseca.ProCamera2D;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[TrackColor(1,0,0.3403339f)]
[TrackClipType(typeof(PC2DAddOrRemoveCameraTargetClip))]
public class PC2DAddOrRemoveCameraTargetTrack : TrackAsset
{
    public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
    {
        // important: assign the timelineClips
        foreach (var timelineClip in GetClips ())
        {
            var clip = timelineClip.asset as PC2DAddOrRemoveCameraTargetClip;
            if (clip != null)
            {
                // Every clip asset on the track keeps its TimelineClip, which CreatePlayable then
                // passes to its behaviour; assets of other types are skipped.
                clip.ClipReference = timelineClip;
            }
        }

        return ScriptPlayable<PC2DAddOrRemoveCameraTargetMixerBehaviour>.Create (graph, inputCount);
    }
}
