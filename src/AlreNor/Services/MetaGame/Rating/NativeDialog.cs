/*
 * Holds the title, message, button labels and store link for a yes/no prompt, then hands them to
 * AndroidDialog.Create when Init runs.
 */
using UnityEngine;

namespace AlreNor.Services.MetaGame.Rating {
    public class NativeDialog {
        private string title;
        private string message;
        private string yesButton;
        private string noButton;
        public string urlString;

        /// <summary>
        /// Defaults the button labels to "Yes" and "No".
        /// </summary>
        public NativeDialog(string title, string message) {
            this.title = title;
            this.message = message;
            this.yesButton = "Yes";
            this.noButton = "No";
        }

        public NativeDialog(string title, string message, string yesButtonText, string noButtonText) {
            this.title = title;
            this.message = message;
            this.yesButton = yesButtonText;
            this.noButton = noButtonText;
        }

        public void SetUrlString(string urlString) {
            this.urlString = urlString;
        }

        public void Init() {
            var dialog = AndroidDialog.Create(this.title, this.message, this.yesButton, this.noButton);

            // The link is copied onto the created dialog at this point, so SetUrlString or a write
            // to urlString must happen before Init to take effect.
            dialog.urlString = urlString;
        }
    }
}
