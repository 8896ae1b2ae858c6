// Stand-in for the Unity engine: Material and Shader, kept as named values (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }

        // 2000 is the Geometry queue, where opaque shaders draw.
        public int renderQueue { get; set; } = 2000;

        public Color color
        {
            get { return properties.TryGetValue("_Color", out object c) ? (Color)c : default; }
            set { properties["_Color"] = value; }
        }

        public void SetTexture(string name, Texture value)
        {
            properties[name] = value;
        }

        // A copy has its own property values and shares the shader.
        protected internal override Object CloneObject()
        {
            var copy = (Material)base.CloneObject();
            copy.properties = new Dictionary<string, object>(properties);
            return copy;
        }
    }

    public class Shader : Object
    {
        static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static Dictionary<string, object> globals = new Dictionary<string, object>();

        // The same name always gives the same shader.
        public static Shader Find(string name)
        {
            if (!shaders.TryGetValue(name, out Shader s))
            {
                s = new Shader();
                s.name = name;
                shaders[name] = s;
            }

            return s;
        }

        public static void SetGlobalColor(string name, Color value)
        {
            globals[name] = value;
        }

        public static void SetGlobalFloat(string name, float value)
        {
            globals[name] = value;
        }

        public static void SetGlobalVector(string name, Vector4 value)
        {
            globals[name] = value;
        }
    }
}
