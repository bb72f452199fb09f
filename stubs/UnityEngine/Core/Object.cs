// Stand-in for the Unity engine: Object (destroyed objects equal null, Destroy, Instantiate, Find*).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal string objectName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject.objectName : objectName;
            set { if (this is Component c) c.gameObject.objectName = value; else objectName = value; }
        }

        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(b, null)) return !Alive(a);
            if (ReferenceEquals(a, null)) return !Alive(b);
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static void Destroy(Object obj, float t = 0f) => EngineHost.ScheduleDestroy(obj, t);
        // The stand-in loads one scene only, so there is nothing to keep the object across.
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindFirstObjectByType<T>() where T : Object => EngineHost.Live<T>().FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => EngineHost.Live<T>().ToArray();

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, position, rotation);

        // Copies the GameObject hierarchy with its components, remapping references into the copied hierarchy,
        // places the copy, then wakes it (Awake/OnEnable) like Unity does.
        static T Clone<T>(T original, Transform parent, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (ReferenceEquals(src, null)) throw new NotSupportedException("The stand-in instantiates GameObjects and components only.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy;
            EngineHost.building = true;
            try
            {
                copy = CopyTree(src, map);
                foreach (var pair in map)
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                copy.name = src.name + "(Clone)";
                Transform t = copy.transform;
                if (parent != null) t.SetParent(parent, false);
                t.position = position;
                t.rotation = rotation;
            }
            finally { EngineHost.building = false; }
            EngineHost.RefreshTree(copy);
            return original is GameObject ? (T)(Object)copy : (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.name) { activeSelfField = src.activeSelfField };
            Transform st = src.transform, t = go.transform;
            map[src] = go;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                go.components.Add(n);
                map[c] = n;
            }
            foreach (var child in st.children)
            {
                var ct = CopyTree(child.gameObject, map).transform;
                ct.parentRef = t;
                t.children.Add(ct);
            }
            return go;
        }

        // The stand-in's own components copy all their state; game scripts copy what Unity serializes
        // (public or [SerializeField], not readonly, not [NonSerialized]).
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
            var engine = typeof(Object).Assembly;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (t.Assembly == engine || (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            IList list = null;
            if (value is Array a) list = (Array)a.Clone();
            else if (value != null && value.GetType().IsGenericType && value.GetType().Namespace == "System.Collections.Generic")
            {
                // Non-list generic collections such as a Dictionary are copied here too, whereas
                // Unity does not serialize them, so its clone keeps the field's initial value.
                var copy = Activator.CreateInstance(value.GetType(), value);
                if (!(copy is IList l)) return copy;
                list = l;
            }
            // Any other reference value, such as an instance of a [Serializable] class, is passed
            // on unchanged, so the original and the clone share one instance; Unity gives the
            // clone its own deserialized copy.
            if (list == null) return value;
            for (int i = 0; i < list.Count; i++)
                if (list[i] is Object e && map.TryGetValue(e, out var r)) list[i] = r;
            return list;
        }
    }
}
