// Stand-in for the Unity engine: Physics queries against the colliders' world boxes (no simulation).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;
        static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();

        internal static void Reset() => ignored.Clear();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastAll(origin, direction, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }

        // Nearest first. A ray starting inside a box does not hit that box.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Unity gives RaycastAll hits in no set order; here they are always sorted by
            // distance, so code that relies on that order can behave differently in Unity.
            var hits = new List<RaycastHit>();
            if (direction.sqrMagnitude < 1e-12f) return hits.ToArray();
            Vector3 d = direction.normalized;
            // Each collider is tested as its world box, so spheres and capsules are hit at box
            // faces and corners, unlike Unity, which tests the real shape; OverlapSphere below
            // does the same.
            foreach (var c in Colliders(layerMask, queryTriggerInteraction))
                if (Slab(c.bounds, origin, d, out float t, out Vector3 normal) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + d * t, normal = normal, distance = t, collider = c });
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, queryTriggerInteraction).Where(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) ignored.Add(Pair(collider1, collider2));
            else ignored.Remove(Pair(collider1, collider2));
        }

        static (int, int) Pair(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        // Enabled colliders on active objects; every object is on the Default layer (0).
        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q) =>
            (layerMask & 1) == 0
                ? Enumerable.Empty<Collider>()
                : EngineHost.Live<Collider>().Where(c => c.enabled && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)).ToList();

        static bool Slab(Bounds box, Vector3 origin, Vector3 d, out float t, out Vector3 normal)
        {
            float[] o = { origin.x, origin.y, origin.z }, dir = { d.x, d.y, d.z };
            Vector3 boxMin = box.min, boxMax = box.max;
            float[] min = { boxMin.x, boxMin.y, boxMin.z }, max = { boxMax.x, boxMax.y, boxMax.z };
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            int axis = -1;
            float sign = 0f;
            t = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(dir[i]) < 1e-9f)
                {
                    if (o[i] < min[i] || o[i] > max[i]) return false;
                    continue;
                }
                float t1 = (min[i] - o[i]) / dir[i], t2 = (max[i] - o[i]) / dir[i];
                float s = dir[i] > 0f ? -1f : 1f;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near) { near = t1; axis = i; sign = s; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            if (axis < 0 || near < 0f) return false;
            t = near;
            normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
            return true;
        }
    }
}
