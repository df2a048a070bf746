/* Stands in for UnityEngine.Timeline: clips and tracks as data holders, plus the track attributes.
 * A track holds the clips the host gives it; nothing plays a timeline. */
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [System.Flags]
    public enum ClipCaps { None = 0 }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    public class TimelineClip
    {
        public double start { get; set; }
        public string displayName { get; set; }
        public Object asset { get; set; }
    }

    public abstract class TrackAsset : PlayableAsset
    {
        /// <summary>Driver: the clips on this track.</summary>
        public List<TimelineClip> clips { get; } = new List<TimelineClip>();
        public IEnumerable<TimelineClip> GetClips() => clips;
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => ScriptPlayable<PlayableBehaviour>.Create(graph, inputCount);
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => CreateTrackMixer(graph, owner, clips.Count);
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TrackColorAttribute : System.Attribute
    {
        public TrackColorAttribute(float r, float g, float b) { }
    }

    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : System.Attribute
    {
        public TrackClipTypeAttribute(System.Type clipClass) { }
    }
}
