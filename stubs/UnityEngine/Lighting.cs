// Stand-in for the Unity engine's lights, renderers, materials and scene lighting settings;
// nothing is drawn, the values are only kept.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot, Directional, Point }

    public sealed class Light : Component
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
    }

    public class Renderer : Component
    {
        private Material own;

        public Material sharedMaterial { get; set; }

        /// <summary>The first read makes the renderer its own copy of the shared material, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (own == null || sharedMaterial != own) own = sharedMaterial = new Material(sharedMaterial);
                return own;
            }
        }
    }

    /// <summary>A material holds the properties that were set on it; its shader is not modelled.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(string name) => this.name = name;

        public Material(Material source) : this(source.name + " (Instance)")
        {
            colors = new Dictionary<string, Color>(source.colors);
            floats = new Dictionary<string, float>(source.floats);
        }

        public bool HasProperty(string property) => colors.ContainsKey(property) || floats.ContainsKey(property);
        public Color GetColor(string property) => colors.TryGetValue(property, out var value) ? value : default;
        public void SetColor(string property, Color value) => colors[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var value) ? value : 0f;
        public void SetFloat(string property, float value) => floats[property] = value;
    }

    public static class RenderSettings
    {
        public static Light sun { get; set; }
        public static Color ambientSkyColor { get; set; }
        public static Color ambientEquatorColor { get; set; }
        public static Color ambientGroundColor { get; set; }
        public static AmbientMode ambientMode { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1 }
}
