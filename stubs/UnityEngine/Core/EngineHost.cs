// Stand-in for the Unity engine: EngineHost, the host's side (scene load, frame loop, OnGUI pass, focus, clearing).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public readonly struct GuiDrawCall
    {
        internal GuiDrawCall(Rect rect, string text, Texture texture, Color color)
        {
            Rect = rect;
            Text = text;
            Texture = texture;
            Color = color;
        }

        public Rect Rect { get; }
        public string Text { get; }
        public Texture Texture { get; }
        public Color Color { get; }
    }

    public static class EngineHost
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object obj, double due)> pending = new List<(Object, double)>();
        internal static bool building;
        static double time, unscaledTime;

        // Runs every static [RuntimeInitializeOnLoadMethod(AfterSceneLoad)] method of the loaded assemblies that use the engine.
        public static void LoadScene()
        {
            var engine = typeof(Object).Assembly;
            var methods = new List<MethodInfo>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    if (assembly != engine && !assembly.GetReferencedAssemblies().Any(r => r.Name == engine.GetName().Name)) continue;
                    types = assembly.GetTypes();
                }
                catch (Exception) { continue; }
                foreach (var type in types)
                    foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()?.loadType == RuntimeInitializeLoadType.AfterSceneLoad && m.GetParameters().Length == 0)
                            methods.Add(m);
            }
            foreach (var m in methods) m.Invoke(null, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.unscaledDeltaTime = deltaTime;
            // Time.deltaTime is not capped here, whereas Unity limits it to Time.maximumDeltaTime.
            Time.deltaTime = deltaTime * Time.timeScale;
            time += Time.deltaTime;
            unscaledTime += deltaTime;
            Time.time = (float)time;

            // Only Start, Update and LateUpdate run in a step; FixedUpdate is never called here,
            // whereas Unity calls it on its fixed timestep.
            var behaviours = LiveBehaviours();
            foreach (var b in behaviours)
                if (b.live && !b.started) { b.started = true; b.Call(MonoBehaviour.Start); }
            foreach (var b in behaviours)
                if (b.live && b.started) b.Call(MonoBehaviour.Update);
            foreach (var b in behaviours)
                if (b.live && b.started) b.Call(MonoBehaviour.LateUpdate);
            DestroyDue();
            Keyboard.current?.TakeEdges();
            Mouse.current?.TakeEdges();
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            double end = unscaledTime + seconds - 1e-6;
            while (unscaledTime < end) Step(deltaTime);
        }

        public static IReadOnlyList<GuiDrawCall> RunGUI()
        {
            var calls = new List<GuiDrawCall>();
            GUI.pass = calls;
            try
            {
                // Each behaviour's OnGUI runs once per RunGUI call here, where Unity calls it
                // several times a frame, once for each GUI event such as layout and repaint.
                foreach (var b in LiveBehaviours())
                    if (b.live && b.Has(MonoBehaviour.OnGUI)) { GUI.color = Color.white; b.Call(MonoBehaviour.OnGUI); }
            }
            finally { GUI.pass = null; }
            return calls.AsReadOnly();
        }

        public static void SetFocus(bool hasFocus)
        {
            foreach (var b in LiveBehaviours())
                if (b.live) b.Call(MonoBehaviour.OnApplicationFocus, hasFocus);
        }

        public static void Clear()
        {
            while (objects.Count > 0) DestroyNow(objects[0].transform.root.gameObject);
            pending.Clear();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Time.timeScale = 1f;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Screen.width = 1920;
            Screen.height = 1080;
            GUI.color = Color.white;
            Physics.Reset();
        }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in objects)
                foreach (var c in go.components)
                    if (c is MonoBehaviour b && b.live) list.Add(b);
            return list;
        }

        internal static IEnumerable<T> Live<T>()
        {
            foreach (var go in objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (var c in go.components.ToArray())
                    if (c is T t) yield return t;
            }
        }

        // Awake once the object is active, then OnEnable/OnDisable as enabled and active change.
        internal static void RefreshComponent(Component c)
        {
            if (building || c.destroyed) return;
            if (!c.awoken && c.gameObject.activeInHierarchy)
            {
                c.awoken = true;
                c.OnAwake();
            }
            if (!(c is Behaviour b)) return;
            bool shouldLive = b.enabledFlag && !b.destroyed && b.gameObject.activeInHierarchy;
            if (shouldLive == b.live) return;
            b.live = shouldLive;
            (b as MonoBehaviour)?.Call(shouldLive ? MonoBehaviour.OnEnable : MonoBehaviour.OnDisable);
        }

        internal static void RefreshTree(GameObject go)
        {
            if (building) return;
            foreach (var c in go.components.ToArray()) RefreshComponent(c);
            foreach (var child in go.transform.children.ToArray()) RefreshTree(child.gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj == null) return;
            pending.Add((obj, t <= 0f ? double.NegativeInfinity : time + t));
        }

        static void DestroyDue()
        {
            for (bool any = true; any;)
            {
                any = false;
                for (int i = 0; i < pending.Count; i++)
                {
                    if (pending[i].due > time + 1e-6) continue;
                    var obj = pending[i].obj;
                    pending.RemoveAt(i--);
                    any = true;
                    DestroyNow(obj);
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            // Destroying a Transform is silently ignored here; Unity refuses it and logs an error.
            if (obj.destroyed || obj is Transform) return;
            if (obj is GameObject go)
            {
                var tree = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToList();
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray())
                        if (c is Behaviour b && b.live) { b.live = false; (b as MonoBehaviour)?.Call(MonoBehaviour.OnDisable); }
                foreach (var g in tree)
                {
                    foreach (var c in g.components.ToArray())
                    {
                        if (c is MonoBehaviour m && m.awoken) m.Call(MonoBehaviour.OnDestroy);
                        c.destroyed = true;
                    }
                    g.destroyed = true;
                    objects.Remove(g);
                }
                go.transform.parentRef?.children.Remove(go.transform);
                go.transform.parentRef = null;
                return;
            }
            if (obj is Component component)
            {
                if (component is Behaviour b && b.live) { b.live = false; (b as MonoBehaviour)?.Call(MonoBehaviour.OnDisable); }
                if (component is MonoBehaviour m && m.awoken) m.Call(MonoBehaviour.OnDestroy);
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }
    }
}
