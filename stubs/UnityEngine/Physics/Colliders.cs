// Stand-in for the Unity engine: colliders and CharacterController (world boxes from shape and transform).
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        /// <summary>
        /// isTrigger has no setter here and so is always false, unlike Unity, where it can be
        /// assigned.
        /// </summary>
        public bool isTrigger { get; }

        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.zero;

        public Bounds bounds => transform.WorldBox(LocalCenter, LocalSize);
        /// <summary>
        /// Clamps to the world box, so points for sphere and capsule colliders can lie off their
        /// curved surface, unlike Unity, which uses the real shape.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);

        internal static Vector3 Capsule(float radius, float height, int direction)
        {
            float d = radius * 2f, h = Mathf.Max(height, d);
            return new Vector3(direction == 0 ? h : d, direction == 1 ? h : d, direction == 2 ? h : d);
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => Vector3.one * (radius * 2f);
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => Capsule(radius, height, direction);
    }

    public sealed class CharacterController : Collider
    {
        public Vector3 center { get; }
        public float radius { get; } = 0.5f;
        public float height { get; } = 2f;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => Capsule(radius, height, 1);

        // Moves the transform by the motion; nothing blocks it.
        public CollisionFlags Move(Vector3 motion)
        {
            if (enabled) transform.position += motion;
            return CollisionFlags.None;
        }
    }
}
