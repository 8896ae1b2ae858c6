// Stand-in for Mech3DotNet.Types.Nodes.Mw: nodes of the base game's archives.
using System.Collections.Generic;

namespace Mech3DotNet.Types.Nodes.Mw
{
    // One of the kinds is set.
    public class NodeMw
    {
        public Empty empty;
        public Object3d object3d;
        public Camera camera;
        public Display display;
        public Light light;
        public Lod lod;
        public Window window;
        public World world;

        public object Variant
        {
            get { return (object) empty ?? (object) object3d ?? (object) camera ?? (object) display ?? (object) light ?? (object) lod ?? (object) window ?? world; }
        }

        public bool IsEmpty() { return empty != null; }
        public Empty AsEmpty() { return empty; }
        public bool IsObject3d() { return object3d != null; }
        public Object3d AsObject3d() { return object3d; }
        public bool IsCamera() { return camera != null; }
        public Camera AsCamera() { return camera; }
        public bool IsDisplay() { return display != null; }
        public Display AsDisplay() { return display; }
        public bool IsLight() { return light != null; }
        public Light AsLight() { return light; }
        public bool IsLod() { return lod != null; }
        public Lod AsLod() { return lod; }
        public bool IsWindow() { return window != null; }
        public Window AsWindow() { return window; }
        public bool IsWorld() { return world != null; }
        public World AsWorld() { return world; }
    }

    public class Empty
    {
        public string name;
        public NodeBitFlags flags;
        public int zoneId;
        public uint parent;
        public BoundingBox unk116;
        public BoundingBox unk140;
        public BoundingBox unk164;
    }

    public class Object3d
    {
        public string name;
        public uint matrixSigns;
        public NodeBitFlags flags;
        public AreaPartition? areaPartition;
        public int meshIndex = -1;
        public uint? parent;
        public List<uint> children;
        public int zoneId;
        public BoundingBox unk116;
        public BoundingBox unk140;
        public BoundingBox unk164;
        public Transformation transformation;
    }

    public class Light
    {
        public Vec3 direction;
        public float diffuse;
        public float ambient;
        public Color color;
        public Range range;
        public uint parentPtr;
    }

    public class Lod
    {
        public string name;
        public int level;
        public Range range;
        public float unk60;
        public uint? unk76;
        public NodeBitFlags flags;
        public int zoneId;
        public AreaPartition? areaPartition;
        public uint parent;
        public List<uint> children;
        public BoundingBox unk116;
    }

    public class World
    {
        public string name;
        public Area area;
        public List<List<PartitionPg>> partitions;
    }
}
