// Stand-in for the Unity engine: GameObject (components, activity, the GetComponent family, CreatePrimitive).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PrimitiveType { Cube = 3 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfField = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            EngineHost.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeInHierarchy => activeSelfField && (transform.parentRef == null || transform.parentRef.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfField == value) return;
            activeSelfField = value;
            EngineHost.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            // [RequireComponent] and [DisallowMultipleComponent] are not honoured here, unlike
            // Unity, which adds required components and refuses duplicates.
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.gameObject = this;
            components.Add(c);
            c.OnAdded();
            EngineHost.RefreshComponent(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parentRef)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    foreach (var c in t.gameObject.components)
                        if (c is T found) return found;
            return default;
        }

        // Self first, then children depth-first; inactive objects only with includeInactive.
        void Collect<T>(List<T> list, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components)
            {
                if (!(c is T t)) continue;
                list.Add(t);
                if (firstOnly) return;
            }
            foreach (var child in transform.children)
            {
                child.gameObject.Collect(list, includeInactive, firstOnly);
                if (firstOnly && list.Count > 0) return;
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            if (type != PrimitiveType.Cube) throw new NotSupportedException("The stand-in builds cube primitives only.");
            var go = new GameObject("Cube");
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.Cube;
            go.AddComponent<MeshRenderer>().sharedMaterial = Material.Default;
            go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
