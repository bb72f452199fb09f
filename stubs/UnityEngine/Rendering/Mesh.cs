// Stand-in for the Unity engine: Mesh and MeshFilter (geometry kept as data; nothing is drawn).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        static Mesh cube;
        Vector3[] verts = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        internal Object owner; // the MeshFilter that made this copy through .mesh

        public Mesh() { }

        internal Mesh(Mesh source)
        {
            name = source.name;
            CopyFrom(source);
        }

        internal void CopyFrom(Mesh source)
        {
            verts = source.vertices;
            uvs = source.uv;
            subMeshes = source.subMeshes.ConvertAll(t => (int[])t.Clone());
            bounds = source.bounds;
        }

        public Bounds bounds { get; set; }
        public int vertexCount => verts.Length;
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        /// <summary>
        /// Any length is kept here, unlike Unity, which refuses a uv array whose length differs
        /// from the vertex count.
        /// </summary>
        public Vector2[] uv { get => (Vector2[])uvs.Clone(); set => uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }

        public int[] triangles
        {
            get => subMeshes.SelectMany(t => t).ToArray();
            set
            {
                // No index is checked against the vertex count here, unlike Unity, which rejects
                // triangles that point past the last vertex.
                subMeshes = new List<int[]> { value == null ? new int[0] : (int[])value.Clone() };
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => subMeshes.Count;
            set
            {
                while (subMeshes.Count < value) subMeshes.Add(new int[0]);
                if (subMeshes.Count > value) subMeshes.RemoveRange(value, subMeshes.Count - value);
            }
        }

        public int[] GetTriangles(int submesh) => (int[])subMeshes[submesh].Clone();

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true)
        {
            subMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var box = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) box.Encapsulate(v);
            bounds = box;
        }

        public void RecalculateNormals() { } // the stand-in keeps no normals
        public void MarkDynamic() { }

        // Unity's built-in cube: 24 vertices (4 per face, outward winding), uv per face, 12 triangles.
        internal static Mesh Cube
        {
            get
            {
                if (cube != null) return cube;
                var v = new List<Vector3>();
                var uv = new List<Vector2>();
                var t = new List<int>();
                foreach (var n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                {
                    Vector3 b = Mathf.Abs(n.y) > 0.5f ? Vector3.forward : Vector3.up, a = Vector3.Cross(b, n);
                    int s = v.Count;
                    v.AddRange(new[] { (n - a - b) * 0.5f, (n + a - b) * 0.5f, (n + a + b) * 0.5f, (n - a + b) * 0.5f });
                    uv.AddRange(new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(1f, 1f), new Vector2(0f, 1f) });
                    t.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
                }
                return cube = new Mesh { name = "Cube", vertices = v.ToArray(), uv = uv.ToArray(), triangles = t.ToArray() };
            }
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        // The filter's own copy of the shared mesh, made on first use.
        public Mesh mesh
        {
            get
            {
                if (sharedMesh == null) sharedMesh = new Mesh { owner = this };
                else if (!ReferenceEquals(sharedMesh.owner, this)) sharedMesh = new Mesh(sharedMesh) { name = sharedMesh.name + " Instance", owner = this };
                return sharedMesh;
            }
        }
    }
}
