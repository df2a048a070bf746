    /*
     * Button handlers that drive the static SoundManagerComponent. Two methods start a music sound
     * and an effect sound and register callbacks for when they end. The rest stop, pause or resume
     * the music, mute or unmute sound groups and switch mixer snapshots. The played sources live
     * in static fields, so all instances share them. Stop, Pause, Resume and ChangeAudio act on
     * the latest PlayMusic result, and they pass null if PlayMusic has not run yet.
     */
    using AlreNor.Services.GameTools.Sound;
    using AlreNor.Services.GameTools.Sound.models;
    using UnityEngine;

    public class testSound : MonoBehaviour
    {
        private static AlreNorAudioSource playedMusic;
        private static AlreNorAudioSource playedFx;
        public void PlayMusic()
        {
            // Each call overwrites playedMusic, so an earlier music source can no longer be
            // reached from this class.
            playedMusic = SoundManagerComponent.Play("Music", null, null, "Music");
            playedMusic.OnEnd = source =>
                                {
                                    Debug.Log("ONEND Music");
                                };
            Debug.Log($"PLAYED SOUND Music →{playedMusic}");
        }

        public void PlayFx()
        {
            playedFx = SoundManagerComponent.Play("Fx", "Drum", null, "Fx");
            playedFx.OnEnd = source =>
                                {
                                    Debug.Log("ONEND FX");
                                };

            Debug.Log($"PLAYED SOUND →{playedFx}");
        }

        public void Stop()
        {
            SoundManagerComponent.Stop(playedMusic);
        }

        public void Pause()
        {
            SoundManagerComponent.Pause(playedMusic);
        }

        public void Resume()
        {
            SoundManagerComponent.Resume(playedMusic);
        }

        public void MuteAll()
        {
            SoundManagerComponent.MuteAll();
        }

        public void MuteMusic()
        {
            SoundManagerComponent.MuteMusic();
        }

        public void MuteFx()
        {
            SoundManagerComponent.MuteFX();
        }

        public void UnMuteAll()
        {
            SoundManagerComponent.UnMuteAll();
        }

        public void UnMuteMusic()
        {
            SoundManagerComponent.UnMuteMusic();
        }

        public void UnMuteFx()
        {
            SoundManagerComponent.UnMuteFX();
        }

        public void ChangeSnapshotToTest()
        {
            SoundManagerComponent.ChangeSnapshot("TEST", 15);
        }

        public void ChangeSnapshotToMute()
        {
            SoundManagerComponent.ChangeSnapshot("MUTE",15);
        }

        public void ChangeAudio()
        {
            // Passes the current music source back with the same group string that PlayMusic used.
            SoundManagerComponent.ChangeAudioOn(playedMusic, "Music", null);
        }
    }
