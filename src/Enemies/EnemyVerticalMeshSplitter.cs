/*
 * Cuts an enemy's visible meshes with a plane and turns each side into its own physics piece.
 * TrySpawnSplit takes every enabled renderer under the visual root and bakes skinned meshes in
 * their current pose. CutMesh moves the vertices to world space and feeds every triangle to two
 * Half accumulators, one per side, which clip it and gather the points where edges cross the
 * plane. Equal materials share one sub-mesh slot across all renderers. When both sides received
 * triangles, each half closes its cut with a cap in an added material tinted cutColor. Each half
 * then becomes a GameObject with mesh, box collider, Rigidbody, DismemberedSoftBodyJiggle and
 * blood trail, pushed apart from the other and away from the attacker.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HolyBlade.Enemies
{
    /// <summary>
    /// Разрубает настоящий Mesh врага плоскостью на две половины с гранью среза и превращает их
    /// в отдельные физические куски, которые кровоточат и мягко дрожат.
    /// </summary>
    public sealed class EnemyVerticalMeshSplitter : MonoBehaviour
    {
        [Header("Половины тела")]
        [SerializeField] [Min(0.1f)] [Tooltip("Масса каждой отрубленной половины.")] private float pieceMass = 1.3f;
        [SerializeField] [Tooltip("Удалять половины тела по истечении времени жизни луж крови. Если выключено, части тела остаются лежать.")] private bool destroyPiecesAfterLifetime;

        /// <summary>
        /// Returns false and spawns nothing when the plane leaves either side empty. bodySize and
        /// cutUp go unused: the real mesh gives the size and the plane alone defines the cut.
        /// </summary>
        public bool TrySpawnSplit(
            GameObject visualRoot, Transform owner, Vector3 center, Vector3 bodySize, Vector3 cutNormal, Vector3 cutUp,
            Transform attacker, Color cutColor, float pieceLifetime, float fallImpulse, float upImpulse,
            ParticleSystem bleedingPrefab, ParticleSystem puddlePrefab, float bloodScale, float puddleRadius, float partBleedingDuration)
        {
            var normal = cutNormal.normalized;
            var materials = new List<Material>();
            // right collects the side where the signed distance along the normal is positive, and
            // left the negative side.
            var right = new Half(1f);
            var left = new Half(-1f);
            var renderers = visualRoot.GetComponentsInChildren<Renderer>();
            for (var i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                // Disabled renderers are left out of both pieces.
                if (!renderer.enabled)
                {
                    continue;
                }

                Mesh mesh = null;
                var skinned = renderer as SkinnedMeshRenderer;
                if (skinned != null && skinned.sharedMesh != null)
                {
                    // The skinned body is cut as it stands now, not in its bind pose.
                    mesh = new Mesh();
                    skinned.BakeMesh(mesh);
                }
                else if (renderer is MeshRenderer)
                {
                    var filter = renderer.GetComponent<MeshFilter>();
                    // A MeshRenderer without a MeshFilter, or a renderer of any other kind, gives
                    // no mesh and is skipped.
                    mesh = filter != null ? filter.sharedMesh : null;
                }

                if (mesh == null)
                {
                    continue;
                }

                CutMesh(mesh, renderer.transform, renderer.sharedMaterials, center, normal, materials, right, left);
                if (skinned != null)
                {
                    // Only the baked copy is destroyed. A MeshFilter's shared mesh is left as it
                    // is.
                    Destroy(mesh);
                }
            }

            if (right.TriangleCount == 0 || left.TriangleCount == 0)
            {
                return false;
            }

            // Shader.Find returns null when the shader is absent, so the Standard shader is tried
            // next.
            var shader = Shader.Find("Universal Render Pipeline/Lit");
            if (shader == null)
            {
                shader = Shader.Find("Standard");
            }

            var cutMaterial = new Material(shader);
            cutMaterial.name = "M_Cut_Flesh";
            cutMaterial.color = cutColor;
            // The cut material goes last, lining up with the cap sub-mesh that CloseCut appends
            // after the renderers' slots, giving n slots plus one on both sides.
            materials.Add(cutMaterial);
            var pieceMaterials = materials.ToArray();

            // Pieces fly away from the attacker as well as apart from each other.
            var away = attacker != null ? Vector3.ProjectOnPlane(center - attacker.position, Vector3.up).normalized : Vector3.zero;
            foreach (var half in new[] { right, left })
            {
                // CloseCut must run before the vertex copy below, because it appends the cap's
                // vertices and its sub-mesh.
                var cutCenter = half.CloseCut(normal);
                var localVertices = new Vector3[half.Vertices.Count];
                for (var i = 0; i < localVertices.Length; i++)
                {
                    // Vertices are made relative to the half's bounds centre, and the piece is
                    // placed at that centre, so the piece appears exactly where the cut left it.
                    localVertices[i] = half.Vertices[i] - half.Bounds.center;
                }

                var pieceName = owner.name + (half.Side > 0f ? "_Половина_Правая" : "_Половина_Левая");
                var mesh = new Mesh();
                mesh.name = pieceName;
                mesh.vertices = localVertices;
                // Uv always has one entry per vertex, because AddVertex adds both together.
                mesh.uv = half.Uv.ToArray();
                mesh.subMeshCount = half.Triangles.Count;
                for (var subMesh = 0; subMesh < half.Triangles.Count; subMesh++)
                {
                    mesh.SetTriangles(half.Triangles[subMesh].ToArray(), subMesh);
                }

                // The cap's vertices are separate from the side vertices, so the recalculated
                // normals give the cut face a hard edge.
                mesh.RecalculateNormals();
                mesh.RecalculateBounds();

                var piece = new GameObject(pieceName);
                piece.transform.position = half.Bounds.center;
                piece.AddComponent<MeshFilter>().sharedMesh = mesh;
                piece.AddComponent<MeshRenderer>().sharedMaterials = pieceMaterials;
                var box = piece.AddComponent<BoxCollider>();
                box.center = mesh.bounds.center;
                box.size = mesh.bounds.size;

                var body = piece.AddComponent<Rigidbody>();
                body.mass = pieceMass;
                body.interpolation = RigidbodyInterpolation.Interpolate;
                body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                // For example, with normal (1, 0, 0) and away (0, 0, 1), the right half flies
                // along (0.71, 0, 0.71) and the left along (-0.71, 0, 0.71), each scaled by
                // fallImpulse, plus upImpulse upward.
                body.AddForce((normal * half.Side + away).normalized * fallImpulse + Vector3.up * upImpulse, ForceMode.Impulse);

                piece.AddComponent<DismemberedSoftBodyJiggle>().Initialize(body);
                // Each piece bleeds out of its cut face; its puddle is half the body's, as for the
                // prototype halves.
                piece.AddComponent<DismemberedBodyPartBloodTrail>().Initialize(
                    bleedingPrefab, puddlePrefab, cutCenter, -normal * half.Side, partBleedingDuration, bloodScale, puddleRadius * 0.5f, pieceLifetime);

                if (destroyPiecesAfterLifetime)
                {
                    Destroy(piece, pieceLifetime);
                }
            }

            return true;
        }

        private static void CutMesh(Mesh mesh, Transform meshTransform, Material[] rendererMaterials, Vector3 center, Vector3 normal, List<Material> materials, Half right, Half left)
        {
            // Mesh.vertices returns a copy, so converting it to world space in place leaves the
            // source mesh unchanged.
            var vertices = mesh.vertices;
            var uv = mesh.uv;
            if (uv.Length != vertices.Length)
            {
                uv = new Vector2[vertices.Length];
            }

            var distances = new float[vertices.Length];
            for (var i = 0; i < vertices.Length; i++)
            {
                vertices[i] = meshTransform.TransformPoint(vertices[i]);
                // Signed distance to the plane: positive on the normal's side and zero on the
                // plane.
                distances[i] = Vector3.Dot(vertices[i] - center, normal);
            }

            // Both halves read the same arrays. BeginMesh resets each half's index map per mesh,
            // since source indices only mean something within one mesh.
            right.BeginMesh(vertices, uv, distances);
            left.BeginMesh(vertices, uv, distances);
            for (var subMesh = 0; subMesh < mesh.subMeshCount; subMesh++)
            {
                // Sub-meshes sharing a material share one sub-mesh of the pieces.
                var material = rendererMaterials.Length > 0 ? rendererMaterials[Mathf.Min(subMesh, rendererMaterials.Length - 1)] : null;
                // IndexOf also merges the same material across different renderers.
                var slot = materials.IndexOf(material);
                if (slot < 0)
                {
                    slot = materials.Count;
                    materials.Add(material);
                    right.Triangles.Add(new List<int>());
                    left.Triangles.Add(new List<int>());
                }

                var triangles = mesh.GetTriangles(subMesh);
                // A trailing group of fewer than three indices is skipped.
                for (var i = 0; i + 2 < triangles.Length; i += 3)
                {
                    right.AddTriangle(slot, triangles[i], triangles[i + 1], triangles[i + 2]);
                    left.AddTriangle(slot, triangles[i], triangles[i + 1], triangles[i + 2]);
                }
            }
        }

        /// <summary>
        /// One side of the plane (Side +1 along the normal), vertices in world space.
        /// </summary>
        private sealed class Half
        {
            /// <summary>
            /// +1 keeps vertices with non-negative distance and -1 those with non-positive
            /// distance, so a vertex exactly on the plane goes to both halves.
            /// </summary>
            public readonly float Side;
            public readonly List<Vector3> Vertices = new List<Vector3>();
            public readonly List<Vector2> Uv = new List<Vector2>();
            public readonly List<List<int>> Triangles = new List<List<int>>();
            /// <summary>
            /// Counts only clipped triangles, not the cap. TrySpawnSplit checks it to decide
            /// whether a side is empty.
            /// </summary>
            public int TriangleCount;
            /// <summary>
            /// This is a field rather than a property, so Encapsulate in AddVertex changes the
            /// stored bounds.
            /// </summary>
            public Bounds Bounds;
            private readonly List<Vector3> cutPoints = new List<Vector3>();
            private readonly List<int> polygon = new List<int>(4);
            private Vector3 cutSum;
            private Vector3[] sourceVertices;
            private Vector2[] sourceUv;
            private float[] sourceDistances;
            /// <summary>
            /// Maps each source vertex to its index in this half, or -1 until first used, so a
            /// vertex shared by several triangles of one mesh is added only once.
            /// </summary>
            private int[] sourceToHalf;

            public Half(float side)
            {
                Side = side;
            }

            public void BeginMesh(Vector3[] vertices, Vector2[] uv, float[] distances)
            {
                sourceVertices = vertices;
                sourceUv = uv;
                sourceDistances = distances;
                sourceToHalf = new int[vertices.Length];
                System.Array.Fill(sourceToHalf, -1);
            }

            public void AddTriangle(int slot, int a, int b, int c)
            {
                // Clipping keeps the winding; a crossing triangle leaves a triangle or a quad.
                polygon.Clear();
                // Take distances a = 1, b = -1, c = 1. The right half gets a, the crossing on ab,
                // the crossing on bc, then c: a quad fanned into two triangles. The left half gets
                // the crossing on ab, then b, then the crossing on bc: one triangle.
                ClipEdge(a, b);
                ClipEdge(b, c);
                ClipEdge(c, a);
                // Fewer than three corners, as for a triangle wholly on the other side, add
                // nothing.
                for (var i = 1; i + 1 < polygon.Count; i++)
                {
                    Triangles[slot].Add(polygon[0]);
                    Triangles[slot].Add(polygon[i]);
                    Triangles[slot].Add(polygon[i + 1]);
                    TriangleCount++;
                }
            }

            /// <summary>
            /// Fans the crossing points around their centroid, facing away from the half.
            /// </summary>
            public Vector3 CloseCut(Vector3 normal)
            {
                var cap = new List<int>();
                Triangles.Add(cap);
                if (cutPoints.Count == 0)
                {
                    // When no edge crossed the plane, the cap stays empty and the first vertex
                    // serves as the bleed position.
                    return Vertices[0];
                }

                var centroid = cutSum / cutPoints.Count;
                // The first point sets the in-plane x axis and normal × x sets the y axis, so
                // Atan2 gives each point's angle around the centroid, from -π to π.
                var axisX = (cutPoints[0] - centroid).normalized;
                var axisY = Vector3.Cross(normal, axisX);
                var angles = new float[cutPoints.Count];
                var points = cutPoints.ToArray();
                for (var i = 0; i < points.Length; i++)
                {
                    var offset = points[i] - centroid;
                    angles[i] = Mathf.Atan2(Vector3.Dot(offset, axisY), Vector3.Dot(offset, axisX));
                }

                // Sort(keys, items) orders the points by angle. An edge shared by two triangles
                // adds its crossing point twice, and such duplicates sort next to each other.
                System.Array.Sort(angles, points);
                var first = Vertices.Count;
                // The centroid is the hub of the fan, and all cap vertices get zero UVs.
                AddVertex(centroid, Vector2.zero);
                for (var i = 0; i < points.Length; i++)
                {
                    AddVertex(points[i], Vector2.zero);
                }

                // Counter-clockwise around the normal faces +normal, which is away from the
                // negative half; the positive half takes the reverse order.
                for (var i = 0; i < points.Length; i++)
                {
                    var current = first + 1 + i;
                    // The modulo wraps the last point back to the first, closing the ring.
                    var next = first + 1 + (i + 1) % points.Length;
                    cap.AddRange(Side > 0f ? new[] { first, next, current } : new[] { first, current, next });
                }

                return centroid;
            }

            private void ClipEdge(int from, int to)
            {
                var fromDistance = sourceDistances[from];
                var toDistance = sourceDistances[to];
                if (fromDistance * Side >= 0f)
                {
                    if (sourceToHalf[from] < 0)
                    {
                        sourceToHalf[from] = AddVertex(sourceVertices[from], sourceUv[from]);
                    }

                    polygon.Add(sourceToHalf[from]);
                }

                // Only a strictly negative product counts as a crossing, so an edge ending on the
                // plane adds no cut point.
                if (fromDistance * toDistance < 0f)
                {
                    // t is where the distance reaches zero along the edge: from 0.2 to -0.6 gives
                    // t = 0.2 / 0.8 = 0.25.
                    var t = fromDistance / (fromDistance - toDistance);
                    var point = Vector3.Lerp(sourceVertices[from], sourceVertices[to], t);
                    // Each crossing adds a new vertex, so crossing vertices are not shared between
                    // triangles.
                    polygon.Add(AddVertex(point, Vector2.Lerp(sourceUv[from], sourceUv[to], t)));
                    cutPoints.Add(point);
                    cutSum += point;
                }
            }

            private int AddVertex(Vector3 position, Vector2 uv)
            {
                if (Vertices.Count == 0)
                {
                    // The first vertex starts the bounds at its own position, so the bounds never
                    // include the origin unless a vertex lies there.
                    Bounds = new Bounds(position, Vector3.zero);
                }

                Bounds.Encapsulate(position);
                Vertices.Add(position);
                Uv.Add(uv);
                return Vertices.Count - 1;
            }
        }
    }
}
