using Mech3DotNet.Types.Nodes;

// The three bounding boxes a node carries, kept as read.
public class ZBBox
{
    public class Box
    {
        public BoundingBox asBlock;
    }

    public Box unk116 = new Box();

    public Box unk140 = new Box();

    public Box unk164 = new Box();
}
