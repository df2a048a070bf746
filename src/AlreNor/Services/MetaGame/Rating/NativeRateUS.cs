/*
 * A native "rate us" prompt. InitRateUS opens a yes/no AndroidDialog, as NativeDialog does, and
 * resolves with the player's answer: yes opens the store link and gives RATED, no gives DECLINED,
 * closing the dialog gives CLOSED.
 */
using RSG;
using UnityEngine;

namespace AlreNor.Services.MetaGame.Rating {
    public class NativeRateUS {
        private string title;
        private string message;
        private string appLink;

        public NativeRateUS(string title, string message) {
            this.title = title;
            this.message = message;
        }

        /// <summary>
        /// The store page opened when the player chooses to rate.
        /// </summary>
        public void SetAppLink(string appLink) {
            this.appLink = appLink;
        }

        public IPromise<MESSAGE_STATE> InitRateUS() {
            var promise = new Promise<MESSAGE_STATE>();
            var dialog = AndroidDialog.Create(this.title, this.message, "Rate", "No, thanks");
            dialog.urlString = appLink;
            dialog.ActionComplete += result => {
                if (result == AndroidDialogResult.YES) {
                    Application.OpenURL(appLink);
                    promise.Resolve(MESSAGE_STATE.RATED);
                } else {
                    promise.Resolve(result == AndroidDialogResult.NO ? MESSAGE_STATE.DECLINED : MESSAGE_STATE.CLOSED);
                }
            };
            return promise;
        }
    }
}
