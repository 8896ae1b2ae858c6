// The fields every named node shares; ZObject3D and ZLod extend it.
public class ZEmpty
{
    public int zoneID;

    public string name;

    public ZNodeBitFlags flags;

    public ZBBox bboxes = new ZBBox();

    public int parent = -1;
}
