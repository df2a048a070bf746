/*
 * Holds mixers, snapshots and clip categories set up in the inspector, and exposes static methods
 * that resolve string IDs against them and forward to SoundManager. The static methods read the
 * lists through Instance, which is only set in Awake, so a component must have awakened before any
 * of them runs. Each lookup is a linear scan that returns the first entry with a matching ID.
 * Update copies SoundManager's mute flags into public fields every frame.
 */
using AlreNor.Services.GameTools.Sound.models;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;

namespace AlreNor.Services.GameTools.Sound
{
    public class SoundManagerComponent : MonoBehaviour
    {
        #region Error messages

        public static string INVALID_AUDIO_MIXER_ID_ERROR = "INVALID AUDIO MIXER ID";
        public static string INVALID_AUDIO_SNAPSHOT_ID_ERROR = "INVALID AUDIO SNAPSHOT ID";
        private static string INVALID_AUDIO_CLIP_KEY_ERROR = "INVALID AUDIO CLIP KEY";
        /// <summary>
        /// Unlike the other messages, this one is thrown as an exception by GetIdentifiedClip
        /// rather than logged.
        /// </summary>
        private static string INVALID_AUDIO_CLIP_ID_ERROR = "INVALID AUDIO CLIP ID";

        #endregion


        #region settings
        [Header("Audio Mixer Snapshots")]
        [FormerlySerializedAs("snapshots")]
        public List<IdentifiedSnapshot> Snapshots;
        /// <summary>
        /// Each component's Awake overwrites this, so the last one to awaken is the one used.
        /// </summary>
        public static SoundManagerComponent Instance;
        #endregion

        #region State

        /// <summary>
        /// These are overwritten every Update, so editing them in the inspector does not change
        /// muting.
        /// </summary>
        [Header("Muting setting")]
        public bool MusicIsMuted = SoundManager.IsMusicMuted;
        public bool FXIsMuted = SoundManager.IsFXMuted;
        #endregion


        #region Audio Settings
        [Header("Audio Mixer Groups")]
        [FormerlySerializedAs("mixers")]
        public List<IdentifiedMixer> Mixers = new List<IdentifiedMixer>();

        /// <summary>
        /// Categories are matched by ID, and each one lists the clips GetIdentifiedClip picks from.
        /// </summary>
        [Header("Audio Clips")]
        public List<AudioClipsCategory> AudioClips = new List<AudioClipsCategory>();

        #endregion


        #region API
        /// <summary>
        /// play a sound
        /// </summary>
        /// <param name="audioClipCategory">category of the audio clip</param>
        /// <param name="audioClipID">id of the audio clip. can be null if category has only one audio clip defined</param>
        /// <param name="position">position of audio. can be null if you want to use position of "SoundManagerComponent"</param>
        /// <param name="audioMixerGroupID">id of audio mixer. can be null</param>
        /// <returns>AlreNorAudioSource created check more settings in AlreNorAudioSource class</returns>
        public static AlreNorAudioSource Play(string audioClipCategory, string audioClipID = null, Transform position = null, string audioMixerGroupID = null)
        {
            // A mixer ID that is given but not found aborts with a warning and null. With no ID,
            // the sound uses a null mixer group.
            AudioMixerGroup audioMixerGroup = null;
            if (audioMixerGroupID != null)
            {
                audioMixerGroup = GetIdentifiedMixer(audioMixerGroupID)?.Mixer;
                if (audioMixerGroup == null)
                {
                    Debug.LogWarning(INVALID_AUDIO_MIXER_ID_ERROR);
                    return null;
                }
            }
            // An unknown category gives null here, but an unknown clip ID in a category with
            // several clips throws, and that is not caught.
            IdentifiedAudioClip audioClip = GetIdentifiedClip(audioClipCategory, audioClipID);
            if (audioClip == null)
            {
                Debug.LogWarning(INVALID_AUDIO_CLIP_KEY_ERROR);
                return null;
            }
            // Without a transform the sound starts at the component's position. It is not parented
            // either way, so it does not follow the transform afterwards.
            return SoundManager.Play(position != null ? position.position : Instance.transform.position, audioClip, audioMixerGroup);
        }

        public static void Stop(AlreNorAudioSource alreNorAudioSource)
        {
            SoundManager.Stop(alreNorAudioSource);
        }

        public static void Stop(Func<AlreNorAudioSource, bool> filter)
        {
            SoundManager.Stop(filter);
        }

        public static AlreNorAudioSource Pause(AlreNorAudioSource alreNorAudioSource)
        {
            return SoundManager.Pause(alreNorAudioSource);
        }

        public static AlreNorAudioSource Resume(AlreNorAudioSource playedSound)
        {
            return SoundManager.Resume(playedSound);
        }

        public static void MuteAll()
        {
            SoundManager.MuteAll();
        }

        public static void MuteMusic()
        {
            SoundManager.MuteMusic();
        }

        public static void MuteFX()
        {
            SoundManager.MuteFX();
        }

        public static void UnMuteAll()
        {
            SoundManager.UnMuteAll();
        }

        public static void UnMuteMusic()
        {
            SoundManager.UnMuteMusic();
        }

        public static void UnMuteFX()
        {
            SoundManager.UnMuteFX();
        }

        /// <summary>
        /// An unknown ID passes null on, which makes SoundManager.ChangeSnapshot throw
        /// NullReferenceException.
        /// </summary>
        public static IdentifiedSnapshot ChangeSnapshot(string ID, int timeDelay = 0)
        {
            IdentifiedSnapshot snapshot = GetIdentifiedSnapshot(ID);
            return SoundManager.ChangeSnapshot(snapshot, timeDelay);
        }

        /// <summary>
        /// An unknown category yields null, and SoundManager.ChangeAudioOn then throws when it
        /// reads the new clip's type.
        /// </summary>
        public static AlreNorAudioSource ChangeAudioOn(AlreNorAudioSource audioSource, string newAudioCatégory, string newAudioId = null)
        {
            IdentifiedAudioClip audioClip = GetIdentifiedClip(newAudioCatégory, newAudioId);
            return SoundManager.ChangeAudioOn(audioSource, audioClip);
        }
        #endregion

        #region private API
        private void Awake()
        {
            Instance = GetComponent<SoundManagerComponent>();
        }

        private void Update()
        {
            MusicIsMuted = SoundManager.IsMusicMuted;
            FXIsMuted = SoundManager.IsFXMuted;
        }

        public static IdentifiedMixer GetIdentifiedMixer(string ID)
        {
            foreach (IdentifiedMixer mixer in Instance.Mixers)
            {
                if (mixer.ID == ID)
                {
                    return mixer;
                }
            }
            return null;
        }

        public static IdentifiedSnapshot GetIdentifiedSnapshot(string ID)
        {
            foreach (IdentifiedSnapshot snapshot in Instance.Snapshots)
            {
                if (snapshot.ID == ID)
                {
                    return snapshot;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: for a category with 3 clips and a null ID, a random clip at index 0 to 2 is
        /// chosen. For a category with 1 clip, that clip is returned whatever ID is given. An empty
        /// category throws at AudioClips[0], and an unknown category returns null.
        /// </summary>
        public static IdentifiedAudioClip GetIdentifiedClip(string key, string ID = null)
        {
            foreach (AudioClipsCategory clipCategory in Instance.AudioClips)
            {
                if (clipCategory.ID == key)
                {
                    if (clipCategory.AudioClips.Count > 1 && ID == null)
                    {
                        // The int overload of Random.Range excludes the maximum, so the index
                        // stays in bounds.
                        return clipCategory.AudioClips[UnityEngine.Random.Range(0, clipCategory.AudioClips.Count)];
                    }
                    else if (clipCategory.AudioClips.Count > 1 && ID != null)
                    {
                        foreach (IdentifiedAudioClip clip in clipCategory.AudioClips)
                        {
                            if (clip.ID == ID)
                            {
                                return clip;
                            }
                        }
                        throw new Exception(INVALID_AUDIO_CLIP_ID_ERROR);
                    }
                    return clipCategory.AudioClips[0];
                }
            }
            return null;
        }
        #endregion
    }
}
