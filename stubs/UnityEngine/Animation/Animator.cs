// Stand-in for the Unity engine: Animator (parameters and states declared by the host; nothing is animated).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Bool = 4, Trigger = 9 }

    public sealed class AnimatorControllerParameter
    {
        public string name { get; set; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public sealed class Animator : Behaviour
    {
        struct Value
        {
            public AnimatorControllerParameterType type;
            public float number;
            public bool flag;
        }

        readonly Dictionary<string, Value> values = new Dictionary<string, Value>();
        readonly List<string> states = new List<string>();

        // Host hooks: the controller asset's part.
        public void DeclareParameter(string name, AnimatorControllerParameterType type) => values[name] = new Value { type = type };
        public void DeclareState(string shortName) => states.Add(shortName);
        public string CurrentState { get; private set; }
        public bool IsTriggerSet(string name) => values.TryGetValue(name, out var v) && v.type == AnimatorControllerParameterType.Trigger && v.flag;

        public AnimatorControllerParameter[] parameters =>
            values.Select(p => new AnimatorControllerParameter { name = p.Key, type = p.Value.type }).ToArray();

        // Writes to undeclared parameters or of the wrong type are ignored.
        void Set(string name, AnimatorControllerParameterType type, float number, bool flag)
        {
            if (name != null && values.TryGetValue(name, out var v) && v.type == type)
                values[name] = new Value { type = type, number = number, flag = flag };
        }

        Value Get(string name, AnimatorControllerParameterType type) =>
            name != null && values.TryGetValue(name, out var v) && v.type == type ? v : default;

        public void SetFloat(string name, float value) => Set(name, AnimatorControllerParameterType.Float, value, false);

        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(name);
            SetFloat(name, dampTime <= 0f ? value : current + (value - current) * Mathf.Clamp01(deltaTime / dampTime));
        }

        public float GetFloat(string name) => Get(name, AnimatorControllerParameterType.Float).number;
        public void SetBool(string name, bool value) => Set(name, AnimatorControllerParameterType.Bool, 0f, value);
        public bool GetBool(string name) => Get(name, AnimatorControllerParameterType.Bool).flag;
        public void SetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 0f, true);
        public void ResetTrigger(string name) => Set(name, AnimatorControllerParameterType.Trigger, 0f, false);

        // FNV-1a over the UTF-16 code units: one stable hash per string.
        public static int StringToHash(string name)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in name)
                {
                    hash ^= c;
                    hash *= 16777619;
                }
                return (int)hash;
            }
        }

        string FindState(int hash) => states.Find(s => StringToHash("Base Layer." + s) == hash || StringToHash(s) == hash);

        public bool HasState(int layerIndex, int stateID) => layerIndex == 0 && FindState(stateID) != null;

        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) => CrossFadeInFixedTime(StringToHash(stateName), fixedTransitionDuration, layer);

        /// <summary>
        /// This stub switches the state at once and ignores the transition duration and layer,
        /// unlike Unity, which blends into the state over fixedTransitionDuration seconds.
        /// </summary>
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1)
        {
            var state = FindState(stateHashName);
            if (state != null) CurrentState = state;
        }
    }
}
