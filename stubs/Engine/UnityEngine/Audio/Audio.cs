/* Stands in for Unity's audio (AudioSource, AudioClip, the mixer group and snapshot) as data
 * holders: nothing is heard. A source counts as playing from Play until Stop or Pause, its time running
 * with the simulated time meanwhile. */
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        private bool playing, paused;
        private float started, pausedAt;
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        /// <summary>Playback position in seconds: the simulated (unscaled) time since Play, held while paused, 0 when stopped.</summary>
        public float time
        {
            get => !playing ? 0f : paused ? pausedAt : Time.unscaledTime - started;
            set { started = Time.unscaledTime - value; pausedAt = value; }
        }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => playing && !paused;
        public void Play() { playing = true; paused = false; time = 0f; }
        public void Stop() { playing = false; paused = false; }
        public void Pause() { if (isPlaying) pausedAt = time; paused = true; }
        public void UnPause() { if (paused) time = pausedAt; paused = false; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }

    public class AudioMixerSnapshot : Object
    {
        public void TransitionTo(float timeToReach) { }
    }
}
