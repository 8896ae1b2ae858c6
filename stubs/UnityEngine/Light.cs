// Stand-in for the Unity engine: Light and its settings, and Flare.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType
    {
        Directional = 1,
        Point = 2
    }

    public enum LightShadows
    {
        Soft = 2
    }

    public class Flare : Object
    {
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float range { get; set; } = 10f;
        public Color color { get; set; } = new Color(1f, 1f, 1f);
        /// <summary>
        /// In this stub the default value 0 has no named member, while Unity names it
        /// LightShadows.None, meaning no shadows.
        /// </summary>
        public LightShadows shadows { get; set; }
        public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
        public float shadowStrength { get; set; } = 1f;
        public Flare flare { get; set; }
    }
}
