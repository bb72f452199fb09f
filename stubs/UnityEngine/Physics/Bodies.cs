// Stand-in for the Unity engine: Rigidbody, joints and Collision (fields and velocity arithmetic; nothing moves them).
using System;

namespace UnityEngine
{
    public enum ForceMode { Impulse = 1 }
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete, ContinuousDynamic = 2, ContinuousSpeculative }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0
    }

    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;

        // ForceMode.Impulse, the one mode the game uses: the velocity changes by force / mass.
        public void AddForce(Vector3 force, ForceMode mode) => linearVelocity += force / mass;

        // The inertia tensor is taken as the mass.
        public void AddTorque(Vector3 torque, ForceMode mode) => angularVelocity += torque / mass;
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
    }

    public sealed class CharacterJoint : Joint { }

    // Never sent: the stand-in simulates no contacts.
    public class Collision
    {
        public Vector3 relativeVelocity { get; }
    }
}
