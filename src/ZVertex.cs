/*
 * A vertex stored as three floats plus two index fields. The vertex property packs the floats into
 * a Vector3 and back, and Triangulator reads it that way.
 */
using UnityEngine;

public class ZVertex
{
    public float x;

    public float y;

    public float z;

    public int myIndex;

    public int zipperOriginalIndex;

    public Vector3 vertex
    {
        get { return new Vector3(x, y, z); }
        set
        {
            x = value.x;
            y = value.y;
            z = value.z;
        }
    }
}
