/*
 * Turns a demon's named bone rig into a physics ragdoll on request. EnableRagdoll gathers the
 * listed bones found under the rig root; if the pelvis is absent it changes nothing and returns
 * false. Otherwise it switches off the Animator and CharacterController found in Awake. Each bone
 * then gets a collider sized from a neighbouring bone, a Rigidbody with an equal share of
 * totalMass, a CharacterJoint to its nearest listed ancestor, and the same impulse away from the
 * attacker.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HolyBlade.Enemies
{
    /// <summary>
    /// Собирает ragdoll на риге демона в момент смерти: Rigidbody, collider и CharacterJoint на
    /// основных костях.
    /// </summary>
    public sealed class DemonRagdollController : MonoBehaviour
    {
        [Header("Ссылки")]
        [SerializeField]
        [Tooltip("Корень рига, под которым ищутся кости. Если пусто, ищется под этим объектом.")]
        private Transform rigRoot;

        [SerializeField]
        [Tooltip("Animator демона, который выключается при включении ragdoll.")]
        private Animator animator;

        [SerializeField]
        [Tooltip("CharacterController демона, который выключается при включении ragdoll.")]
        private CharacterController characterController;

        [Header("Физика ragdoll")]
        [SerializeField]
        [Min(0.1f)]
        [Tooltip("Общая масса тела, поровну распределяемая по костям.")]
        private float totalMass = 20f;

        [SerializeField]
        [Range(0.05f, 0.5f)]
        [Tooltip("Радиус collider кости как доля её длины.")]
        private float boneRadiusScale = 0.22f;

        [SerializeField]
        [Min(0.01f)]
        [Tooltip("Наименьший радиус collider кости.")]
        private float minBoneRadius = 0.045f;

        [SerializeField]
        [Min(0.01f)]
        [Tooltip("Наибольший радиус collider кости.")]
        private float maxBoneRadius = 0.16f;

        [SerializeField]
        [Min(0.01f)]
        [Tooltip("Длина кости, если у неё нет соседней кости для оценки.")]
        private float fallbackBoneLength = 0.25f;

        [SerializeField]
        [Min(0f)]
        [Tooltip("Затухание вращения костей, чтобы тело не крутилось.")]
        private float boneAngularDamping = 0.6f;

        // Parents come before their children, so every joint finds its body already built.
        private static readonly string[] BoneNames =
        {
            "CC_Base_Pelvis",
            "CC_Base_Spine01",
            "CC_Base_Spine02",
            "CC_Base_Head",
            "CC_Base_L_Upperarm",
            "CC_Base_L_Forearm",
            "CC_Base_R_Upperarm",
            "CC_Base_R_Forearm",
            "CC_Base_L_Thigh",
            "CC_Base_L_Calf",
            "CC_Base_R_Thigh",
            "CC_Base_R_Calf"
        };

        private const string HeadBoneName = "CC_Base_Head";

        private void Awake()
        {
            if (rigRoot == null)
            {
                rigRoot = transform;
            }

            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            if (characterController == null)
            {
                characterController = GetComponent<CharacterController>();
            }
        }

        public bool EnableRagdoll(Transform attacker, float impulse, float upImpulse)
        {
            // Inactive transforms are included. When several transforms share a name, Array.Find
            // returns the first one.
            var rig = (rigRoot != null ? rigRoot : transform).GetComponentsInChildren<Transform>(true);
            if (System.Array.Find(rig, t => t.name == BoneNames[0]) == null)
            {
                return false;
            }

            var bones = new List<Transform>(BoneNames.Length);
            for (var i = 0; i < BoneNames.Length; i++)
            {
                var bone = System.Array.Find(rig, t => t.name == BoneNames[i]);
                // Other missing bones are skipped. FindParentBone then links their children to the
                // next listed ancestor further up.
                if (bone != null)
                {
                    bones.Add(bone);
                }
            }

            if (animator != null)
            {
                // With the Animator off it no longer poses the bones that the bodies now move, and
                // the disabled controller stops colliding and moving the root.
                animator.enabled = false;
            }

            if (characterController != null)
            {
                characterController.enabled = false;
            }

            var direction = attacker != null
                ? Vector3.ProjectOnPlane(transform.position - attacker.position, Vector3.up)
                : -transform.forward;
            // With no attacker, or an attacker within about 3 cm horizontally, the body is pushed
            // backward instead.
            if (direction.sqrMagnitude <= 0.001f)
            {
                direction = -transform.forward;
            }

            // For example, direction (3, 0, 4) with impulse 5 and upImpulse 2 gives a push of (3,
            // 2, 4).
            var push = direction.normalized * impulse + Vector3.up * upImpulse;
            var bodies = new Dictionary<Transform, Rigidbody>(bones.Count);
            for (var i = 0; i < bones.Count; i++)
            {
                var bone = bones[i];
                var parent = FindParentBone(bone, bones);
                AddBoneCollider(bone, FindChildBone(bone, bones), parent);

                var body = bone.gameObject.AddComponent<Rigidbody>();
                // With all twelve bones and the default 20 kg, each bone gets about 1.67 kg. When
                // fewer bones are found, they share the same total.
                body.mass = totalMass / bones.Count;
                body.angularDamping = boneAngularDamping;
                body.interpolation = RigidbodyInterpolation.Interpolate;
                body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;

                if (parent != null)
                {
                    // The pelvis has no listed ancestor, so it is the only body without a joint.
                    bone.gameObject.AddComponent<CharacterJoint>().connectedBody = bodies[parent];
                }

                bodies.Add(bone, body);
                // Because all masses are equal, the same impulse gives every bone the same
                // starting velocity, push divided by mass, so the body moves off as one.
                body.AddForce(push, ForceMode.Impulse);
            }

            return true;
        }

        private void AddBoneCollider(Transform bone, Transform child, Transform parent)
        {
            // The bone runs toward its child bone; a bone without one (head, forearm, calf)
            // continues the line from its parent, or uses the fallback length.
            var segment = child != null
                ? bone.InverseTransformPoint(child.position)
                : parent != null
                    ? bone.InverseTransformPoint(bone.position * 2f - parent.position)
                    : Vector3.zero;
            // In FightScene's rig, the pelvis's child Spine01 lies at local (0, 0.2, 0). That
            // gives length 0.2, radius Clamp(0.044, 0.045, 0.16) = 0.045, and a y-axis capsule of
            // height 0.2 centred at (0, 0.1, 0).
            var length = segment.magnitude;
            if (length <= 0.01f)
            {
                segment = Vector3.up * fallbackBoneLength;
                length = fallbackBoneLength;
            }

            var radius = Mathf.Clamp(length * boneRadiusScale, minBoneRadius, maxBoneRadius);
            if (bone.name == HeadBoneName)
            {
                var sphere = bone.gameObject.AddComponent<SphereCollider>();
                sphere.radius = Mathf.Clamp(length * 0.5f, minBoneRadius, maxBoneRadius);
                sphere.center = segment.normalized * sphere.radius;
                return;
            }

            var capsule = bone.gameObject.AddComponent<CapsuleCollider>();
            var absolute = new Vector3(Mathf.Abs(segment.x), Mathf.Abs(segment.y), Mathf.Abs(segment.z));
            // The capsule lies along the bone's local axis closest to the segment.
            capsule.direction = absolute.x >= absolute.y && absolute.x >= absolute.z ? 0 : absolute.y >= absolute.z ? 1 : 2;
            capsule.center = segment * 0.5f;
            capsule.radius = radius;
            // The height never drops below the diameter, even for a very short bone.
            capsule.height = Mathf.Max(length, radius * 2f);
        }

        private static Transform FindChildBone(Transform bone, List<Transform> bones)
        {
            // The first listed bone whose nearest listed ancestor is this one, e.g. Spine01 for
            // the pelvis rather than a thigh.
            for (var i = 0; i < bones.Count; i++)
            {
                // For Spine02 in FightScene's rig, the head is listed before the upper arms, so
                // the spine's collider points at the head.
                if (FindParentBone(bones[i], bones) == bone)
                {
                    return bones[i];
                }
            }

            // A bone that no listed bone descends from, such as a forearm or calf, gets null here.
            return null;
        }

        private static Transform FindParentBone(Transform bone, List<Transform> bones)
        {
            // Listed bones come parents first, so the nearest listed ancestor already has a body.
            for (var parent = bone.parent; parent != null; parent = parent.parent)
            {
                // The walk passes over unlisted transforms such as the model root. It gives null
                // for the pelvis, since none of its ancestors is listed.
                if (bones.Contains(parent))
                {
                    return parent;
                }
            }

            return null;
        }
    }
}
