/* Part of the Unity engine stand-in: the handheld device; a vibration prints one line. */
namespace UnityEngine {
    public static class Handheld {
        public static void Vibrate() => Debug.Log("[Handheld] vibrate");
    }
}
