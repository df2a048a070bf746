/* Stands in for Unity's Animator as a data holder: parameters set are kept and read back, and a
 * state started with Play counts as a one-second clip, so its normalizedTime reaches 1 one second
 * (of game time) later. No animation is applied. */
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object { }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float normalizedTime { get; internal set; }
        public bool IsName(string name) => this.name == name;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly Dictionary<int, (string state, float start)> layers = new Dictionary<int, (string, float)>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public void SetTrigger(string name) { parameters[name] = true; }
        public void ResetTrigger(string name) { parameters[name] = false; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public void SetInteger(string name, int value) { parameters[name] = value; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        /// <summary>Also true for a trigger that was set.</summary>
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;
        public int GetInteger(string name) => parameters.TryGetValue(name, out var v) && v is int i ? i : 0;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) && v is float f ? f : 0f;

        public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
        {
            layers[layer < 0 ? 0 : layer] = (stateName, Time.time - normalizedTime);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (!layers.TryGetValue(layerIndex, out var s)) return new AnimatorStateInfo { name = "" };
            return new AnimatorStateInfo { name = s.state, normalizedTime = Time.time - s.start };
        }
    }
}
