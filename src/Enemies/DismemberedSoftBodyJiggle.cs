/*
 * Makes a detached piece's meshes look soft by bending copies of their vertices, while physics
 * keeps using the rigid body. Initialize, run directly or from Awake if nothing called it first,
 * scales the strength and caches a per-piece mesh copy. Each LateUpdate turns the body's motion
 * and recent collision impulses into a target offset, eases the shared wobble offset toward it
 * with a damped spring, and pushes that offset into every cached mesh. Collision callbacks only
 * add to the impulse that LateUpdate consumes and decays.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HolyBlade.Enemies
{
    /// <summary>
    /// Визуально делает свободный кусок тела мягким. Физика и collider остаются твёрдыми,
    /// но mesh вершины слегка инерционно прогибаются при движении и ударах.
    /// </summary>
    public sealed class DismemberedSoftBodyJiggle : MonoBehaviour
    {
        [Header("Мягкость")]
        [SerializeField, Min(0f), Tooltip("Сила визуальной желейности от движения и ударов.")]
        private float wobbleStrength = 0.075f;

        [SerializeField, Min(0f), Tooltip("Как быстро мясо возвращается к исходной форме.")]
        private float stiffness = 28f;

        [SerializeField, Min(0f), Tooltip("Затухание желейного колебания.")]
        private float damping = 8f;

        [SerializeField, Min(0f), Tooltip("Максимальное смещение вершин, чтобы кусок не ломался визуально.")]
        private float maxVertexOffset = 0.09f;

        [SerializeField, Min(0f), Tooltip("Насколько столкновение с полом усиливает дрожание мяса.")]
        private float collisionImpulseScale = 0.018f;

        private readonly List<MeshState> meshes = new List<MeshState>(8);
        private Rigidbody body;
        private Vector3 wobbleOffset;
        private Vector3 wobbleVelocity;
        private Vector3 externalImpulse;
        private bool initialized;

        /// <summary>
        /// Without a body, motion adds nothing and only collision impulses move the target.
        /// </summary>
        public void Initialize(Rigidbody attachedBody, float strengthMultiplier = 1f)
        {
            body = attachedBody != null ? attachedBody : GetComponent<Rigidbody>();
            // The multiplier is floored at 0.05, so a zero multiplier turns 0.075 into 0.00375
            // rather than switching the effect off.
            wobbleStrength = Mathf.Max(0f, wobbleStrength * Mathf.Max(0.05f, strengthMultiplier));
            CacheMeshes();
            initialized = true;
        }

        private void Awake()
        {
            if (!initialized)
                Initialize(GetComponent<Rigidbody>());
        }

        private void LateUpdate()
        {
            if (meshes.Count == 0)
                return;

            // Flesh lags behind motion, hence the negated velocity: falling at (0,-2,0) with
            // strength 0.075 gives (0,0.15,0), which the next line clamps to 0.09.
            Vector3 targetOffset = body != null
                ? -body.linearVelocity * wobbleStrength + body.angularVelocity * (wobbleStrength * 0.18f)
                : Vector3.zero;
            targetOffset = Vector3.ClampMagnitude(targetOffset + externalImpulse, maxVertexOffset);

            // The floor keeps the spring advancing a little even when deltaTime is zero.
            float dt = Mathf.Max(Time.deltaTime, 0.0001f);
            Vector3 springForce = (targetOffset - wobbleOffset) * stiffness;
            // Velocity is updated before position, a semi-implicit Euler step that stays stable at
            // the default stiffness.
            wobbleVelocity += springForce * dt;
            // Exponential damping keeps decay frame-rate independent: at 60 fps each frame keeps
            // exp(-8*0.0167), about 88%, of the velocity.
            wobbleVelocity *= Mathf.Exp(-damping * dt);
            wobbleOffset += wobbleVelocity * dt;
            wobbleOffset = Vector3.ClampMagnitude(wobbleOffset, maxVertexOffset);
            // The impulse fades by about 15% per frame at 60 fps, so a hit produces a short jolt.
            externalImpulse = Vector3.Lerp(externalImpulse, Vector3.zero, 1f - Mathf.Exp(-10f * dt));

            for (int i = 0; i < meshes.Count; i++)
                ApplyWobble(meshes[i]);
        }

        private void OnDestroy()
        {
            // The mesh copies made by filter.mesh belong to this piece alone.
            for (int i = 0; i < meshes.Count; i++)
                Destroy(meshes[i].Mesh);
        }

        private void OnCollisionEnter(Collision collision)
        {
            AddCollisionImpulse(collision);
        }

        private void OnCollisionStay(Collision collision)
        {
            // Applied every physics step while touching, so resting contact keeps feeding a weaker
            // jiggle.
            AddCollisionImpulse(collision, 0.35f);
        }

        private void CacheMeshes()
        {
            meshes.Clear();
            MeshFilter[] filters = GetComponentsInChildren<MeshFilter>(true);
            for (int i = 0; i < filters.Length; i++)
            {
                MeshFilter filter = filters[i];
                if (filter == null || filter.sharedMesh == null || filter.sharedMesh.vertexCount == 0)
                    continue;

                // Accessing filter.mesh gives this renderer its own copy, so editing vertices
                // leaves the shared asset and other pieces untouched.
                Mesh mesh = filter.mesh;
                mesh.MarkDynamic();
                Vector3[] original = mesh.vertices;
                Bounds bounds = mesh.bounds;
                meshes.Add(new MeshState
                {
                    Mesh = mesh,
                    OriginalVertices = original,
                    AnimatedVertices = new Vector3[original.Length],
                    LocalCenter = bounds.center,
                    Radius = Mathf.Max(0.05f, bounds.extents.magnitude)
                });
            }
        }

        private void ApplyWobble(MeshState state)
        {
            if (state.Mesh == null || state.OriginalVertices == null)
                return;

            // The spring runs in world space, but vertices are local, so the offset is rotated
            // into local space first.
            Vector3 localOffset = transform.InverseTransformDirection(wobbleOffset);
            float time = Time.time * 9.5f;
            for (int i = 0; i < state.OriginalVertices.Length; i++)
            {
                Vector3 original = state.OriginalVertices[i];
                // 0 at the bounds center, 1 at the radius or beyond.
                float centerWeight = Mathf.Clamp01((original - state.LocalCenter).magnitude / state.Radius);
                float noise = Mathf.Sin(time + original.x * 6.3f + original.y * 4.7f + original.z * 5.1f) * 0.16f;
                // A center vertex moves 0.35 of the offset and an edge vertex 1.2, so the outside
                // sways more than the core; the noise varies this by up to 16%.
                Vector3 vertexOffset = localOffset * (0.35f + centerWeight * 0.85f) * (1f + noise);
                state.AnimatedVertices[i] = original + Vector3.ClampMagnitude(vertexOffset, maxVertexOffset);
            }

            state.Mesh.vertices = state.AnimatedVertices;
            // Bounds follow the moved vertices so culling does not clip the bulge.
            state.Mesh.RecalculateBounds();
        }

        private void AddCollisionImpulse(Collision collision, float multiplier = 1f)
        {
            if (collision == null)
                return;

            Vector3 impulse = collision.relativeVelocity * (collisionImpulseScale * multiplier);
            // Each contact is capped, but the sum can grow; the clamp on the target in LateUpdate
            // bounds its effect.
            externalImpulse += Vector3.ClampMagnitude(impulse, maxVertexOffset * 1.5f);
        }

        private sealed class MeshState
        {
            public Mesh Mesh;
            public Vector3[] OriginalVertices;
            public Vector3[] AnimatedVertices;
            public Vector3 LocalCenter;
            public float Radius;
        }
    }
}
