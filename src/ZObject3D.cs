/// <summary>
/// An object node built on ZEmpty; mesh_index defaults to -1, not 0.
/// </summary>
public class ZObject3D : ZEmpty
{
    public int matrix_signs;

    public ZPartition.Indices area_partition;

    public int mesh_index = -1;

    // null is the identity.
    public ZTransformation transformation;

    public int[] children;
}
