using Mech3DotNet.Types.Nodes;

public class ZLod : ZEmpty
{
    public int level;

    // Near and far distance.
    public float[] range;

    public float unk60;

    public uint? unk76;

    public AreaPartition? area_partition;

    public object[] children;

    // Bounding box a.xyz, b.xyz.
    public float[] unk116;

    public int zone_id
    {
        get { return zoneID; }
        set { zoneID = value; }
    }
}
