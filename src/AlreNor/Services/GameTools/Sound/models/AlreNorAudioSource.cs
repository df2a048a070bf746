/*
 * Serializable holders pair string IDs with Unity audio objects (clips, mixer groups, snapshots),
 * and AlreNorAudioSource wraps one AudioSource on its own GameObject. Play starts a repeating
 * Sequence that polls the source and calls Stop once playback has ended. Stop runs only once: it
 * tells SoundManager, cancels the poll, fires OnEnd and destroys the GameObject, and OnDestroy
 * routes back into Stop so an outside Destroy follows the same path.
 */
using System.Collections.Generic;
using UnityEngine.Audio;
using AlreNor.Services.DevTools;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
namespace AlreNor.Services.GameTools.Sound.models
{
    /// <summary>
    ///     Store the information about a sound
    /// </summary>
    [System.Serializable]
    public class IdentifiedAudioClip
    {
        public string ID;
        [FormerlySerializedAs("type")] public SoundType Type;
        public AudioClip AudioClip;
        
        public IdentifiedAudioClip(AudioClip audioClip, string id)
        {
            AudioClip = audioClip;
            ID = id;
        }
        
        public IdentifiedAudioClip(AudioClip audioClip, string id, SoundType type)
        {
            AudioClip = audioClip;
            ID = id;
            Type = type;
        }

        public override string ToString () {
            return "IdentifiedAudioClip{ " +
                   "\nID : " + ID +
                   "\ntype : " + Type +
                   "\nAudioClip" + AudioClip +
                   "\n}";
        }
    }

    [System.Serializable]
    public class AudioClipsCategory
    {
        public string ID;
        public List<IdentifiedAudioClip> AudioClips;

        public AudioClipsCategory(List<IdentifiedAudioClip> audioClips, string id)
        {
            AudioClips = audioClips;
            ID = id;
        }
    }
    
    /// <summary>
    ///     Store the information about a Mixer
    /// </summary>
    [System.Serializable]
    public class IdentifiedMixer
    {
        public string ID;
        public AudioMixerGroup Mixer;

        public IdentifiedMixer(AudioMixerGroup mixer, string id)
        {
            Mixer = mixer;
            ID = id;
        }
    }
    
    /// <summary>
    ///     Store the information about a Snapshot
    /// </summary>
    [System.Serializable]
    public class IdentifiedSnapshot
    {
        public string ID;
        public AudioMixerSnapshot Snapshot;

        public IdentifiedSnapshot(AudioMixerSnapshot snapshot, string id)
        {
            Snapshot = snapshot;
            ID = id;
        }
    }
    
    /// <summary>
    ///     Store The AudioSource GameObject
    /// </summary>
    [System.Serializable]
    public class AlreNorAudioSource : MonoBehaviour
    {
        public string ID;
        public AudioSource AudioSource;
        public IdentifiedAudioClip Clip;
        
        public bool IsPaused { get; private set; }
        public bool IsStopped { get; private set; }
        public bool IsMuted { get; private set; }

        private Sequence _stopSequence;
        public System.Action<AlreNorAudioSource> OnEnd;

        public AlreNorAudioSource(AudioSource audioSource, SoundType type, string id = null)
        {
            Init(audioSource, type, id);
        }

        /// <summary>
        /// Requires audioSource.clip to be non-null, since the clip's name builds the Clip ID, as
        /// in "Clip_" followed by the clip name.
        /// </summary>
        public AlreNorAudioSource Init (AudioSource audioSource, SoundType type, string id = null) {
            AudioSource = audioSource;
            ID = id;
            Clip = new IdentifiedAudioClip(audioSource.clip, "Clip_" + audioSource.clip.name, type);
            return this;
        }

        /// <summary>
        /// Without an audioSource, a new AudioSource component is added to this GameObject.
        /// </summary>
        public AlreNorAudioSource Init (
                IdentifiedAudioClip audioClip, AudioMixerGroup audioMixer = null,
                AudioSource audioSource = null, System.Action<AlreNorAudioSource> onEnd = null
        ) {
            if(!audioSource) audioSource = gameObject.AddComponent<AudioSource>();
            Clip = audioClip;
            
            audioSource.clip = audioClip.AudioClip;
            // The ID is "AlreNorAudioSource_" followed by the mixer name when a mixer is given,
            // then the clip ID. For example, mixer "Music" and clip ID "Theme" give
            // "AlreNorAudioSource_MusicTheme".
            ID = "AlreNorAudioSource_";
            
            if(audioMixer != null) {
                audioSource.outputAudioMixerGroup = audioMixer;
                ID += audioMixer.name;
            }
            
            AudioSource = audioSource;
            ID += Clip.ID;
            OnEnd = onEnd;
            // Resets the pause and stop flags so a reused component can play again. IsMuted is
            // left as it was.
            IsPaused = false;
            IsStopped = false;
            
            return this;
        }
        
        public void Play()
        {
            AudioSource.Play();
            // The poll is created only once, so Replace and Resume, which call Play again, reuse
            // it. It treats "time is 0 and not playing" as finished. A paused source keeps its
            // time, so the poll does not stop it unless it was paused at time 0.
            if (_stopSequence == null) {
                _stopSequence = Sequence.Create();
                _stopSequence.AddAction(
                    () => {
                        if (AudioSource.time == 0 && !AudioSource.isPlaying) {
                            Stop();
                        }
                    }
                ).RunRepeat(-1, 0, .33f);
            }
        }

        public void Stop()
        {
            // This guard matters because Destroy below triggers OnDestroy, which calls Stop again.
            // Without it, SoundManager and OnEnd would be notified twice.
            if (IsStopped) return;
            
            IsStopped = true;
            // SoundManager is told first, then the poll is cancelled, then the audio stops, and
            // only then do OnEnd listeners run, just before the GameObject is destroyed.
            SoundManager.Stop(this);
            if (_stopSequence != null) _stopSequence.StopNow();
            AudioSource.Stop();
            if (OnEnd != null) OnEnd(this);
            Destroy(gameObject);
        }
        
        /// <summary>
        /// Keeps the same AudioSource, mixer and ID, and only swaps the clip. Play then restarts
        /// it.
        /// </summary>
        public void Replace(IdentifiedAudioClip newAudio) {
            AudioSource.Stop();
            AudioSource.clip = newAudio.AudioClip;
            Clip = newAudio;
            Play();
        }

        public void Pause()
        {
            if (IsPaused) return;
            IsPaused = true;
            AudioSource.Pause();
        }

        public void Resume()
        {
            // A paused source continues from where it paused. An unpaused source that is not
            // playing is started again through Play.
            if (IsPaused) {
                IsPaused = false;
                AudioSource.UnPause();
            } else {
                if (!AudioSource.isPlaying) {
                    Play();
                }
            }
        }
        
        public void Mute()
        {
            AudioSource.mute = true;
            IsMuted = true;
        }
        
        public void UnMute()
        {
            AudioSource.mute = false;
            IsMuted = false;
        }

        /// <summary>
        /// Routes a Destroy made elsewhere through Stop, so SoundManager and OnEnd still hear of
        /// it.
        /// </summary>
        void OnDestroy()
        {
            Stop();
        }
        
        
        public override string ToString () {
            return "AlreNorAudioSource{" +
                   "\nID : "               + ID +
                   ",\nAudioSource : "     + AudioSource +
                   ",\nIdentifiedAudioClip : " + Clip +
                   "\nIsPaused : "         + IsPaused +
                   "\nIsStopped : "        + IsStopped +
                   "\nOnEnd : "            + OnEnd +
                   "}";
        }
    }

}
