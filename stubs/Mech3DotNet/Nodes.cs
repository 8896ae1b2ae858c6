// Stand-in for Mech3DotNet.Types.Nodes: node parts shared by the Mw, Pm and Rc node types.
using System;

namespace Mech3DotNet.Types.Nodes
{
    [Flags]
    public enum NodeBitFlags : uint
    {
        IntersectSurface = 1
    }

    public struct BoundingBox
    {
        public Vec3 a;
        public Vec3 b;
    }

    public struct AreaPartition
    {
        public int x;
        public int y;
    }

    public struct Area
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public class Transformation
    {
        // Radians.
        public Vec3 rotation;
        public Vec3 translation;
    }

    public class Camera
    {
        public Range clip;
        public Range fov;
    }

    public class Display
    {
        public Color clearColor;
        public int resolutionX;
        public int resolutionY;
    }

    public class Window
    {
        public string name;
    }

    public class PartitionPg
    {
        public int x;
        public int y;
        public float zMin;
        public float zMax;
    }

    public class PartitionNg
    {
        public int x;
        public int y;
        public float zMin;
        public float zMax;
    }
}
