// Stand-in for Mech3DotNet's basic value types (Vec3, Color, Range), GameType and Conversions.
namespace Mech3DotNet.Types
{
    public struct Vec3
    {
        public float x;
        public float y;
        public float z;
    }

    // Material colours use 0-255 per channel; display and fog colours use 0-1.
    public struct Color
    {
        public float r;
        public float g;
        public float b;
    }

    public struct Range
    {
        public float min;
        public float max;
    }
}

namespace Mech3DotNet
{
    using Mech3DotNet.Types;

    public enum GameType
    {
        Mw,
        Pm,
        Rc
    }

    public static class Conversions
    {
        public static UnityEngine.Vector3 ToUnity(Vec3 v)
        {
            return new UnityEngine.Vector3(v.x, v.y, v.z);
        }

        public static UnityEngine.Color ToUnity(Color c)
        {
            return new UnityEngine.Color(c.r, c.g, c.b);
        }

        public static UnityEngine.Vector2 ToUnity(Range r)
        {
            return new UnityEngine.Vector2(r.min, r.max);
        }
    }
}
