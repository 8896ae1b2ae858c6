/*
 * One world partition cell: grid coordinates, height bounds with a midpoint, and an optional
 * centre object. Indices is the grid pair that ZObject3D.area_partition uses.
 */
using UnityEngine;

public class ZPartition
{
    public class Indices
    {
        public int x;

        public int y;

        public Indices(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public int x;

    public int y;

    public float z_min;

    public float z_max;

    public float z_mid;

    public GameObject partitionCenter;
}
