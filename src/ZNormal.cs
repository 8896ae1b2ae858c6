/*
 * A normal stored as three floats; the normal property converts to and from Vector3.
 */
using UnityEngine;

public class ZNormal
{
    public float x;

    public float y;

    public float z;

    public Vector3 normal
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
