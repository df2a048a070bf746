/*
 * Renders leaderboard entries with Unity UI. RankLine fills a row's position, name, score and
 * profile picture from a UserRank and picks colours through Colors. YourController shows the
 * player's own row from a RankResponse, or hides itself when there is none to show. PodiumElement
 * reuses the row logic unchanged.
 */
using AlreNor.Libs.JSON;
using AlreNor.Services.DevTools.Request;
using AlreNor.Tools.Extensions;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AlreNor.Services.MetaGame.Ranking {
    public class PodiumElement : RankLine {
        [SerializeField]
        private Text Complement;

        public override void Init(UserRank rank, int position) {
            base.Init(rank, position);
        }
    }

    public class RankLine : MonoBehaviour {
        [SerializeField]
        private RankLineFields Fields;
        [SerializeField]
        private Colors colors;

        public virtual void Init(UserRank rank, int position = 0) {
            bool isMyself = rank.Id == Session.Instance.Id;
            // For the player's own row, a zero position falls back to the server rank, so
            // YourController calling Init(MyRank) with no position shows, say, 57 from rank.Rank;
            // every other row shows the position it was given.
            int targetPosition = isMyself && position == 0 ? rank.Rank : position;

            Fields.Position.text = targetPosition.ToString();
            Fields.Position.color = colors.GetColor(targetPosition, isMyself);

            Fields.UserName.text = rank.UserName;
            Fields.UserName.color = isMyself ? colors.MySelf : colors.Grey;

            Fields.Score.text = rank.BestScore.ToString();
            Fields.Score.color = colors.Gold;

            // The picture arrives through a promise, so the sprite is set later, rescaled in COVER
            // mode to the Profile image's current rect size.
            rank.ProfilePicture.Then((sprite) => {
                var rect = this.Fields.Profile.GetComponent<RectTransform>();
                this.Fields.Profile.sprite = sprite.Rescale((int)rect.rect.width, (int)rect.rect.height, RESCALE_MODE.COVER);
            });
        }
    }


    [Serializable]
    public class RankLineFields {
        public Image Profile;
        public Text UserName;
        public Text Score;
        public Text Position;
    }

    [Serializable]
    public class Colors {
        [SerializeField]
        internal Color Gold;
        [SerializeField]
        internal Color Grey;
        [SerializeField]
        internal Color Coper;
        [SerializeField]
        internal Color MySelf;

        /// <summary>
        /// The player's own row always gets MySelf; otherwise position 1 is Gold, 3 is Coper, and 2
        /// shares Grey with every other position.
        /// </summary>
        public Color GetColor(int position, bool me = false) {
            if (me) {
                return MySelf;
            }
            switch (position) {
                case 1: {
                        return Gold;
                    }
                case 2: {
                        return Grey;
                    }
                case 3: {
                        return Coper;
                    }

                default: {
                        return Grey;
                    }
            }
        }
    }
    public class YourController : MonoBehaviour {
        [SerializeField]
        private RankLine yourLine;

        public void Init(RankResponse response) {
            this.gameObject.SetActive(response.MyRank != null && response.MyRank.BestScore != 0);

            // A missing entry or a best score of 0 hides the panel and returns here, so yourLine
            // is never filled from an absent entry.
            if (response.MyRank == null || response.MyRank.BestScore == 0) {
                return;
            }

            yourLine.Init(response.MyRank);
        }
    }
}
