// Stand-in for the Unity engine: Rigidbody, joints and Collision (fields and velocity arithmetic; nothing moves them).
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate }
    public enum CollisionDetectionMode { Discrete, ContinuousDynamic = 2, ContinuousSpeculative }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0
    }

    public sealed class Rigidbody : Component
    {
        const float FixedDeltaTime = 0.02f;

        public float mass { get; set; } = 1f;
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        public bool isKinematic { get; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) linearVelocity += Change(force, mode);
        }

        // The inertia tensor is taken as the mass.
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) angularVelocity += Change(torque, mode);
        }

        Vector3 Change(Vector3 v, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return v * FixedDeltaTime / mass;
                case ForceMode.Acceleration: return v * FixedDeltaTime;
                case ForceMode.Impulse: return v / mass;
                default: return v;
            }
        }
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
