/* Part of the Unity engine stand-in: a component that can be enabled or disabled. */
namespace UnityEngine {
    public class Behaviour : Component {
        internal bool disabled; // inverted, so that components created uninitialised start enabled

        public bool enabled {
            get => !disabled;
            set {
                if (disabled == !value) return;
                disabled = !value;
                if (this is MonoBehaviour mb && go != null && !destroyed) EngineLoop.Refresh(mb);
            }
        }
    }
}
