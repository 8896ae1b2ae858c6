/*
 * A texture coordinate with an integer vIndex; uv packs u and v into a Vector2 and back.
 */
using UnityEngine;

public class Zuv
{
    public float u;

    // Already flipped (1 - v).
    public float v;

    public int vIndex;

    public Vector2 uv
    {
        get { return new Vector2(u, v); }
        set
        {
            u = value.x;
            v = value.y;
        }
    }
}
