public class ZPolygon
{
    public bool unk_bit;

    public bool vtx_bit;

    // Material index, 0 based.
    public int texture_index;

    public int texture_info;

    public int[] vertex_indices;

    // One per corner.
    public Zuv[] uv_coords;

    public ZNormal[] normal_indices;

    public bool triangleStrip;
}
