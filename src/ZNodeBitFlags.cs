/*
 * Copies the one node flag used here out of Mech3DotNet's bit set into a bool.
 */
using Mech3DotNet.Types.Nodes;

public struct ZNodeBitFlags
{
    public bool intersect_surface;

    public static ZNodeBitFlags FromDotNet(NodeBitFlags flags)
    {
        return new ZNodeBitFlags
        {
            intersect_surface = (flags & NodeBitFlags.IntersectSurface) != 0
        };
    }
}
