// Stand-in for the Unity engine: Material, Shader and Texture (property values kept; nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        internal string[] properties;

        public static Shader Find(string name)
        {
            if (known.Count == 0)
            {
                Add("Universal Render Pipeline/Lit", "_BaseColor", "_EmissionColor");
                Add("Standard", "_Color", "_EmissionColor");
                Add("Universal Render Pipeline/Particles/Unlit", "_BaseColor");
                Add("Particles/Standard Unlit", "_Color");
            }
            return name != null && known.TryGetValue(name, out var s) ? s : null;
        }

        static void Add(string name, params string[] properties) => known[name] = new Shader { name = name, properties = properties };
    }

    public sealed class Material : Object
    {
        static Material defaultMaterial;
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();
        internal Object owner; // the Renderer that made this copy through .material(s)

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
            keywords = new HashSet<string>(source.keywords);
        }

        public Shader shader { get; set; }

        string MainColor => HasProperty("_BaseColor") ? "_BaseColor" : "_Color";
        public Color color { get => GetColor(MainColor); set => SetColor(MainColor, value); }

        /// <summary>
        /// Knows only the color properties listed in Shader.Find, so a name such as _MainTex gives
        /// false here, although Unity's Standard shader declares it.
        /// </summary>
        public bool HasProperty(string name) => shader != null && Array.IndexOf(shader.properties, name) >= 0;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : name == "_Color" || name == "_BaseColor" ? Color.white : Color.black;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);

        internal static Material Default => defaultMaterial != null ? defaultMaterial : defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        static Texture2D white;
        Texture2D() { }
        public static Texture2D whiteTexture => white != null ? white : white = new Texture2D { name = "UnityWhite" };
    }
}
