// Stand-in for the Unity engine: Renderer, MeshRenderer and SkinnedMeshRenderer (materials and bounds only).
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];

        public bool enabled { get; set; } = true;
        public int sortingOrder { get; set; }

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set
            {
                mats = mats.Length == 0 ? new Material[1] : (Material[])mats.Clone();
                mats[0] = value;
            }
        }

        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])value.Clone(); }

        // Per-renderer copies of the materials, made on first use.
        public Material material { get => Own(0); }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < mats.Length; i++) Own(i);
                return (Material[])mats.Clone();
            }
        }

        Material Own(int i)
        {
            if (i >= mats.Length) return null;
            var m = mats[i];
            if (m != null && !ReferenceEquals(m.owner, this)) m = mats[i] = new Material(m) { name = m.name + " (Instance)", owner = this };
            return m;
        }

        internal virtual Mesh BoundsMesh => null;

        // The world box of the mesh's bounds; a zero box at the position without a mesh.
        public Bounds bounds
        {
            get
            {
                var mesh = BoundsMesh;
                return mesh == null ? new Bounds(transform.position, Vector3.zero) : transform.WorldBox(mesh.bounds.center, mesh.bounds.size);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        internal override Mesh BoundsMesh => sharedMesh;

        // The stand-in poses nothing, so the baked mesh is the shared mesh as it is.
        public void BakeMesh(Mesh mesh) => mesh.CopyFrom(sharedMesh);
    }
}
