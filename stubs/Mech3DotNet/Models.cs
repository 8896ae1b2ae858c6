// Stand-in for Mech3DotNet's mechlib models, texture and motion types.
using System.Collections.Generic;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Types.Nodes.Pm;

namespace Mech3DotNet.Types.Gamez.Mechlib
{
    // Node 0 is the root; Object3d.meshIndex indexes meshes.
    public class ModelMw
    {
        public List<NodeMw> nodes;
        public List<MeshMw> meshes;
    }

    public class ModelPm
    {
        public List<NodePm> nodes;
        public List<MeshNg> meshes;
    }
}

namespace Mech3DotNet.Types.Image
{
    public enum TextureAlpha
    {
        None,
        Simple,
        Full
    }

    public enum TextureStretch
    {
        None,
        Horizontal,
        Vertical,
        Both
    }

    public class TextureInfo
    {
        public TextureAlpha alpha;
        public TextureStretch stretch;
    }

    public class FusedTexture
    {
        public TextureInfo info;
        // Encoded PNG.
        public byte[] data;
    }
}

namespace Mech3DotNet.Types.Motion
{
    public class Motion<TQuat, TVec>
    {
        public List<MotionPart<TQuat, TVec>> parts;
    }

    public class MotionPart<TQuat, TVec>
    {
        public string name;
        public List<MotionFrame<TQuat, TVec>> frames;
    }

    // rotation holds (w, x, y, z) in its x, y, z, w slots, as the archive stores it.
    public class MotionFrame<TQuat, TVec>
    {
        public TQuat rotation;
        public TVec translation;
    }
}
