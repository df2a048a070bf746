/*
 * Drives a mute toggle button's Image from SoundManager state. Update recomputes IsMute every
 * frame for the selected channel and swaps the sprite, with All counting as muted only when both
 * music and FX are muted. OnClick flips between Mute and UnMute, which call the matching
 * SoundManager method.
 */
using AlreNor.Services.GameTools.Sound;
using UnityEngine;
using UnityEngine.UI;

namespace AlreNor.Services.GameTools.Sound {
    // ReSharper disable once RedundantNameQualifier
    [RequireComponent(typeof(Image))]
    public class MuteButtonComponent : MonoBehaviour {
        public enum MuteType { Music, FX, All}
        public MuteType ActiveMute;
        public bool IsMute;
        public Sprite MuteSoundImage;
        public Sprite UnMuteSoundImage;

        void Update() {
            IsMute = false;
            if (ActiveMute == MuteType.All && SoundManager.IsFXMuted && SoundManager.IsMusicMuted) {
                 IsMute = true;            
            } else if (ActiveMute == MuteType.FX && SoundManager.IsFXMuted) {
                IsMute = true;
            } else if (ActiveMute == MuteType.Music && SoundManager.IsMusicMuted) {
                IsMute = true;
            }
            
            updateUI();
        }

        private void updateUI() {
            var img = gameObject.GetComponent<Image>();
            // While muted the UnMuteSoundImage sprite is shown, otherwise MuteSoundImage.
            if(IsMute) img.sprite = UnMuteSoundImage;
            else img.sprite = MuteSoundImage;
        }

        public void Mute () {
            switch (ActiveMute) {
                case MuteType.All: SoundManager.MuteAll(); break;
                case MuteType.Music: SoundManager.MuteMusic(); break;
                case MuteType.FX: SoundManager.MuteFX(); break;
            }
            // Set here for an immediate sprite change; Update overwrites it from SoundManager on
            // the next frame.
            IsMute = true;
            updateUI();
        }

        public void UnMute () {
            switch (ActiveMute) {
                case MuteType.All: SoundManager.UnMuteAll(); break;
                case MuteType.Music: SoundManager.UnMuteMusic(); break;
                case MuteType.FX: SoundManager.UnMuteFX(); break;
            }
            IsMute = false;
            updateUI();
        }
        
        public void OnClick() {
            if (IsMute) UnMute();
            else Mute();
        }
    }
}
