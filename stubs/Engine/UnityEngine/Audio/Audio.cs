/* Stands in for Unity's audio (AudioSource, AudioClip, the mixer group and snapshot) as data
 * holders: nothing is heard. A source counts as playing from Play until Stop or Pause. */
namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        private bool playing, paused;
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        /// <summary>Playback position in seconds; no sound advances it.</summary>
        public float time { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying => playing && !paused;
        public void Play() { playing = true; paused = false; time = 0f; }
        public void Stop() { playing = false; paused = false; time = 0f; }
        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }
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
