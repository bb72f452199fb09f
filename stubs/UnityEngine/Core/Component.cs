// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (lifecycle methods found by name).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool awoken;

        public GameObject gameObject { get; internal set; }
        /// <summary>
        /// A Start method written as a coroutine (returning IEnumerator) is invoked here but its
        /// return value is dropped, so its body never runs; Unity runs such a Start as a coroutine.
        /// </summary>
        public Transform transform => gameObject.transform;

        internal virtual void OnAdded() { }
        internal virtual void OnAwake() { }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        internal bool live; // OnEnable has run and OnDisable not since

        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                EngineHost.RefreshComponent(this);
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal const int Awake = 0, OnEnable = 1, OnDisable = 2, Start = 3, Update = 4, LateUpdate = 5, OnGUI = 6, OnApplicationFocus = 7, OnDestroy = 8;
        static readonly string[] names = { "Awake", "OnEnable", "OnDisable", "Start", "Update", "LateUpdate", "OnGUI", "OnApplicationFocus", "OnDestroy" };
        static readonly Dictionary<Type, MethodInfo[]> cache = new Dictionary<Type, MethodInfo[]>();

        internal bool started;

        MethodInfo[] Methods
        {
            get
            {
                if (cache.TryGetValue(GetType(), out var found)) return found;
                var methods = new MethodInfo[names.Length];
                for (int i = 0; i < names.Length; i++)
                {
                    var args = i == OnApplicationFocus ? new[] { typeof(bool) } : Type.EmptyTypes;
                    for (var t = GetType(); methods[i] == null && t != typeof(MonoBehaviour); t = t.BaseType)
                        methods[i] = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
                }
                return cache[GetType()] = methods;
            }
        }

        internal bool Has(int message) => Methods[message] != null;

        internal void Call(int message, object arg = null) =>
            Methods[message]?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, arg == null ? null : new[] { arg }, null);

        internal override void OnAwake() => Call(Awake);
    }
}
