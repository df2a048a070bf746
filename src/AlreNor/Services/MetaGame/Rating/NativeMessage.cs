/*
 * Constructing either overload immediately calls AndroidMessage.Create with the given title,
 * message and button label, which defaults to "Ok".
 */
namespace AlreNor.Services.MetaGame.Rating {
    public class NativeMessage {
        public NativeMessage(string title, string message) {
            this.init(title, message, "Ok");
        }

        public NativeMessage(string title, string message, string ok) {
            this.init(title, message, ok);
        }

        private void init(string title, string message, string ok) {
            AndroidMessage.Create(title, message, ok);
        }
    }
}
