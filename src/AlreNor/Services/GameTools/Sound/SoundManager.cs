/*
 * Keeps a static registry of the sounds started through it, grouped by SoundType, and a mute flag
 * for each type. Every Play overload builds or wraps an AlreNorAudioSource and then goes through
 * Play(AlreNorAudioSource), which applies the type's mute flag, starts the sound and files it
 * under its clip type. The single-source Stop, Pause and Resume only act on sources found in that
 * registry. The filter overloads walk every registered source through AffectAllFilteredAudio.
 * Because the mute flags persist, a sound started later under a muted type starts silent.
 */
using AlreNor.Services.GameTools.Sound.models;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace AlreNor.Services.GameTools.Sound
{
    public static class SoundManager
    {
        /// <summary>
        /// Logged by Stop and Pause when the source is not in the registry.
        /// </summary>
        public static readonly string AUDIO_SOURCE_IS_NOT_REGISTERED = "AUDIO SOURCE IS NOT REGISTERED";

        /// <summary>
        /// Set only by ChangeSnapshot, so it stays null until that is first called.
        /// </summary>
        public static IdentifiedSnapshot ActiveSnapshot { get; private set; }

        /// <summary>
        /// Only Music and FX have entries, and Play indexes this with the clip's type, so a clip
        /// type without an entry here would throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<SoundType, bool> _mutedType = new Dictionary<SoundType, bool>()     {
         { SoundType.Music, false},
         { SoundType.FX, false}
        };
        /// <summary>
        /// Lists are created lazily the first time a type is played. Stop(AlreNorAudioSource)
        /// removes entries and ChangeAudioOn moves them between types.
        /// </summary>
        private static Dictionary<SoundType, List<AlreNorAudioSource>> _activeSounds = new Dictionary<SoundType, List<AlreNorAudioSource>>();

        public static bool IsFXMuted
        {
            get
            {
                return _mutedType[SoundType.FX];
            }
        }

        public static bool IsMusicMuted
        {
            get
            {
                return _mutedType[SoundType.Music];
            }
        }

        /// <summary>
        /// Creates an unparented GameObject at the given world position, attaches and initialises a
        /// source, then registers and starts it through Play(AlreNorAudioSource).
        /// </summary>
        public static AlreNorAudioSource Play(Vector3 position, IdentifiedAudioClip audioClip, AudioMixerGroup audioMixer = null, Action<AlreNorAudioSource> onEnd = null)
        {
            GameObject go = new GameObject();
            go.transform.position = position;
            AlreNorAudioSource source = go.AddComponent<AlreNorAudioSource>();
            source.Init(audioClip, audioMixer, onEnd: onEnd);

            return Play(source);
        }

        /// <summary>
        /// Same as the position overload, but the new GameObject is a child of parent, so it moves
        /// with parent afterwards.
        /// </summary>
        public static AlreNorAudioSource Play(GameObject parent, IdentifiedAudioClip audioClip, AudioMixerGroup audioMixer = null, Action<AlreNorAudioSource> onEnd = null)
        {
            GameObject go = new GameObject();
            go.transform.SetParent(parent.transform);
            AlreNorAudioSource source = go.AddComponent<AlreNorAudioSource>();
            source.Init(audioClip, audioMixer, onEnd: onEnd);

            return Play(source);
        }

        /// <summary>
        /// Assigns the clip to the Unity source first, because the next overload builds its
        /// IdentifiedAudioClip from audioSource.clip.
        /// </summary>
        public static AlreNorAudioSource Play(AudioSource audioSource, AudioClip audioClip, SoundType type, Action<AlreNorAudioSource> onEnd = null)
        {
            audioSource.clip = audioClip;
            return Play(audioSource, type, onEnd);
        }

        /// <summary>
        /// Adds the wrapper to the existing source's GameObject and uses the clip's name as its ID.
        /// audioSource.clip must not be null, since its name is read.
        /// </summary>
        public static AlreNorAudioSource Play(AudioSource audioSource, SoundType type, Action<AlreNorAudioSource> onEnd = null)
        {
            GameObject go = audioSource.gameObject;
            AlreNorAudioSource source = go.AddComponent<AlreNorAudioSource>();
            source.Init(new IdentifiedAudioClip(audioSource.clip, audioSource.clip.name, type), audioSource: audioSource, onEnd: onEnd);
            return Play(source);
        }

        /// <summary>
        /// Muting happens before Play so that a sound of a muted type is never briefly audible.
        /// Registration is unconditional, so playing the same instance twice lists it twice.
        /// </summary>
        public static AlreNorAudioSource Play(AlreNorAudioSource alreNorAudioSource)
        {
            alreNorAudioSource.gameObject.name = alreNorAudioSource.ID;
            if (_mutedType[alreNorAudioSource.Clip.Type])
            {
                alreNorAudioSource.Mute();
            }
            alreNorAudioSource.Play();
            if (!_activeSounds.ContainsKey(alreNorAudioSource.Clip.Type))
            {
                _activeSounds.Add(alreNorAudioSource.Clip.Type, new List<AlreNorAudioSource>());
            }
            _activeSounds[alreNorAudioSource.Clip.Type].Add(alreNorAudioSource);
            return alreNorAudioSource;
        }

        /// <summary>
        /// An already stopped source is not stopped again, but it is still removed from its type
        /// list. An unregistered source is only warned about.
        /// </summary>
        public static void Stop(AlreNorAudioSource audioSource)
        {
            if (IsSourceRegistered(audioSource))
            {
                if (!audioSource.IsStopped)
                {
                    audioSource.Stop();
                }

                _activeSounds[audioSource.Clip.Type].Remove(audioSource);
            }
            else
            {
                Debug.LogWarning(AUDIO_SOURCE_IS_NOT_REGISTERED);
            }
        }

        /// <summary>
        /// Unlike Stop(AlreNorAudioSource), this leaves the matching sources in their type lists.
        /// </summary>
        public static void Stop(Func<AlreNorAudioSource, bool> filter)
        {
            AffectAllFilteredAudio(filter, (audioSource) => audioSource.Stop());
        }

        /// <summary>
        /// Returns the input either way, so calls can be chained.
        /// </summary>
        public static AlreNorAudioSource Pause(AlreNorAudioSource audioSource)
        {
            if (IsSourceRegistered(audioSource))
            {
                audioSource.Pause();
            }
            else
            {
                Debug.LogWarning(AUDIO_SOURCE_IS_NOT_REGISTERED);
            }
            return audioSource;
        }

        public static List<AlreNorAudioSource> Pause(Func<AlreNorAudioSource, bool> filter)
        {
            return AffectAllFilteredAudio(filter, (audioSource) => audioSource.Pause());
        }

        /// <summary>
        /// A registered paused source resumes, and a registered source that is not paused is played
        /// again. An unregistered source is returned untouched, with no warning.
        /// </summary>
        public static AlreNorAudioSource Resume(AlreNorAudioSource audioSource)
        {
            if (IsSourceRegistered(audioSource))
            {
                if (audioSource.IsPaused)
                {
                    audioSource.Resume();
                }
                else
                {
                    audioSource.Play();
                }
            }
            return audioSource;
        }

        /// <summary>
        /// Calls Resume on each match without the IsPaused check done by the single-source
        /// overload.
        /// </summary>
        public static List<AlreNorAudioSource> Resume(Func<AlreNorAudioSource, bool> filter)
        {
            return AffectAllFilteredAudio(filter, (audioSource) => audioSource.Resume());
        }

        /// <summary>
        /// The flag is set before current sources are muted, so Play also mutes later music.
        /// </summary>
        public static void MuteMusic()
        {
            _mutedType[SoundType.Music] = true;
            Mute(SoundType.Music);
        }

        public static void MuteFX()
        {
            _mutedType[SoundType.FX] = true;
            Mute(SoundType.FX);
        }

        public static void MuteAll()
        {
            MuteFX();
            MuteMusic();
        }

        /// <summary>
        /// Mutes only the current matches. The per-type flags are untouched, so new sounds still
        /// start unmuted.
        /// </summary>
        public static List<AlreNorAudioSource> Mute(Func<AlreNorAudioSource, bool> filter)
        {
            return AffectAllFilteredAudio(filter, (audioSource) => audioSource.Mute());
        }

        /// <summary>
        /// Does nothing when no source of this type has ever been played.
        /// </summary>
        private static void Mute(SoundType type)
        {
            if (_activeSounds.ContainsKey(type))
            {
                foreach (AlreNorAudioSource audioSource in _activeSounds[type])
                {
                    audioSource.Mute();
                }
            }
        }

        /// <summary>
        /// Clearing the flag lets later music play audibly, and the current music sources are
        /// unmuted too.
        /// </summary>
        public static void UnMuteMusic()
        {
            _mutedType[SoundType.Music] = false;
            UnMute(SoundType.Music);
        }
        public static void UnMuteFX()
        {
            _mutedType[SoundType.FX] = false;
            UnMute(SoundType.FX);
        }
        public static void UnMuteAll()
        {
            UnMuteFX();
            UnMuteMusic();
        }

        /// <summary>
        /// Like Mute(filter), this leaves the per-type flags unchanged.
        /// </summary>
        public static List<AlreNorAudioSource> UnMute(Func<AlreNorAudioSource, bool> filter)
        {
            return AffectAllFilteredAudio(filter, (audioSource) => audioSource.UnMute());
        }

        private static void UnMute(SoundType type)
        {
            if (_activeSounds.ContainsKey(type))
            {
                foreach (AlreNorAudioSource audioSource in _activeSounds[type])
                {
                    audioSource.UnMute();
                }
            }
        }

        /// <summary>
        /// Iterates a copy of each list because Stop removes from the list, and changing a list
        /// while enumerating it throws InvalidOperationException. The type keys stay, holding empty
        /// lists.
        /// </summary>
        public static void Flush()
        {
            foreach (List<AlreNorAudioSource> sources in _activeSounds.Values)
            {
                foreach (AlreNorAudioSource source in new List<AlreNorAudioSource>(sources))
                {
                    Stop(source);
                }
            }
        }

        /// <summary>
        /// timeDelay is the transition length in seconds, converted to float for TransitionTo. A
        /// null snapshot throws before ActiveSnapshot changes.
        /// </summary>
        public static IdentifiedSnapshot ChangeSnapshot(IdentifiedSnapshot snapshot, int timeDelay = 0)
        {
            snapshot.Snapshot.TransitionTo(timeDelay);
            ActiveSnapshot = snapshot;
            return snapshot;
        }

        /// <summary>
        /// Re-files the source when its clip type changes, so type muting and IsSourceRegistered
        /// still find it. The current type must already have a list, or the Remove lookup throws.
        /// The new type's mute flag is not applied here.
        /// </summary>
        public static AlreNorAudioSource ChangeAudioOn(AlreNorAudioSource audioSource, IdentifiedAudioClip newAudio)
        {
            if (audioSource.Clip.Type != newAudio.Type)
            {
                _activeSounds[audioSource.Clip.Type].Remove(audioSource);
                if (!_activeSounds.ContainsKey(newAudio.Type))
                {
                    _activeSounds.Add(newAudio.Type, new List<AlreNorAudioSource>());
                }
                _activeSounds[newAudio.Type].Add(audioSource);
            }
            audioSource.Replace(newAudio);
            return audioSource;
        }

        /// <summary>
        /// Returns the sources that matched, in registry order. Example: with two FX sources and
        /// one Music source registered, a filter on FX returns both FX sources and applies the
        /// action to each. Each inner list is copied first, so the action may remove from it.
        /// </summary>
        private static List<AlreNorAudioSource> AffectAllFilteredAudio(Func<AlreNorAudioSource, bool> filter, Action<AlreNorAudioSource> action)
        {
            List<AlreNorAudioSource> list = new List<AlreNorAudioSource>();
            foreach (List<AlreNorAudioSource> audioSources in _activeSounds.Values)
            {
                foreach (AlreNorAudioSource audioSource in new List<AlreNorAudioSource>(audioSources))
                {
                    if (filter(audioSource))
                    {
                        list.Add(audioSource);
                        action(audioSource);
                    }
                }
            }
            return list;
        }

        private static bool IsSourceRegistered(AlreNorAudioSource audioSource)
        {
            // The ContainsKey test stops a source whose type was never played from throwing
            // KeyNotFoundException.
            return _activeSounds.ContainsKey(audioSource.Clip.Type) && _activeSounds[audioSource.Clip.Type].Contains(audioSource);
        }
    }
}
