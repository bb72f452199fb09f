// Stand-in for the Unity engine: Camera (projection arithmetic only) and Light (settings only).
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; } = 60f;

        public static Camera main
        {
            get
            {
                foreach (var go in EngineHost.objects)
                    if (go.activeInHierarchy)
                        foreach (var c in go.components)
                            if (c is Camera camera && camera.enabled) return camera;
                return null;
            }
        }

        // Perspective projection onto Screen.width x Screen.height: pixels from the bottom left, z the depth along forward.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float focal = Screen.height * 0.5f / (float)System.Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(Screen.width * 0.5f + p.x * focal / p.z, Screen.height * 0.5f + p.y * focal / p.z, p.z);
        }
    }

    public enum LightType { Point = 2 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }
}
