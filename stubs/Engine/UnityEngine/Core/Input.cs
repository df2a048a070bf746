/* Part of the Unity engine stand-in: input state that the host sets (SetMouseButton, SetKey,
 * mousePosition); the Down/Up queries are true for the one frame after a change. */
using System.Collections.Generic;

namespace UnityEngine {
    public static class Input {
        static readonly HashSet<int> buttons = new HashSet<int>(), buttonsDown = new HashSet<int>(), buttonsUp = new HashSet<int>();
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; set; }

        public static bool GetMouseButton(int button) => buttons.Contains(button);
        public static bool GetMouseButtonDown(int button) => buttonsDown.Contains(button);
        public static bool GetMouseButtonUp(int button) => buttonsUp.Contains(button);
        public static bool GetKey(KeyCode key) => keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);

        /// <summary>Driver: presses or releases a mouse button (0 = left/touch).</summary>
        public static void SetMouseButton(int button, bool pressed) {
            if (pressed ? buttons.Add(button) : buttons.Remove(button)) (pressed ? buttonsDown : buttonsUp).Add(button);
        }
        /// <summary>Driver: presses or releases a key.</summary>
        public static void SetKey(KeyCode key, bool pressed) {
            if (pressed ? keys.Add(key) : keys.Remove(key)) (pressed ? keysDown : keysUp).Add(key);
        }

        internal static void EndFrame() { buttonsDown.Clear(); buttonsUp.Clear(); keysDown.Clear(); keysUp.Clear(); }
        internal static void Reset() { EndFrame(); buttons.Clear(); keys.Clear(); mousePosition = Vector3.zero; }
    }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32 }
}
