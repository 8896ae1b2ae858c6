// Stand-in for Mech3DotNet.Types.Gamez.Mesh and its Mw, Ng and Rc meshes.
using System.Collections.Generic;

namespace Mech3DotNet.Types.Gamez.Mesh
{
    public struct UvCoord
    {
        public float u;
        public float v;
    }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Mw
{
    public class MeshMw
    {
        public List<Vec3> vertices;
        public List<Vec3> normals;
        public List<PolygonMw> polygons;
    }

    public class PolygonMw
    {
        public bool unkBit;
        public bool vtxBit;
        public uint materialIndex;
        public uint textureInfo;
        public List<uint> vertexIndices;
        public List<UvCoord> uvCoords;
        public List<uint> normalIndices;
    }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Ng
{
    public class MeshNg
    {
        public List<Vec3> vertices;
        public List<Vec3> normals;
        public List<PolygonNg> polygons;
    }

    public class PolygonNg
    {
        public PolygonFlagsNg flags;
        public List<PolygonMaterialNg> materials;
        public List<uint> vertexIndices;
        public List<uint> normalIndices;
    }

    public struct PolygonFlagsNg
    {
        public bool triangleStrip;
    }

    public class PolygonMaterialNg
    {
        public uint materialIndex;
        public List<UvCoord> uvCoords;
    }
}

namespace Mech3DotNet.Types.Gamez.Mesh.Rc
{
    public class MeshRc
    {
        public List<Vec3> vertices;
        public List<Vec3> normals;
        public List<PolygonRc> polygons;
    }

    public class PolygonRc
    {
        public uint materialIndex;
        public List<uint> vertexIndices;
        public List<UvCoord> uvCoords;
        public List<uint> normalIndices;
    }
}
