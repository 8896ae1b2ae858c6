/*
 * Triangulates a simple polygon given as 3D vertices. The constructor projects the polygon to 2D
 * by dropping the axis its normal leans along most, and Triangulate clips ears from the projected
 * ring. The result holds indices into the original vertex array, three per triangle. IsEar accepts
 * a corner only if it is convex and no other remaining vertex lies inside it.
 */
using System.Collections.Generic;
using UnityEngine;

// Ear clipping of a planar polygon given in 3D.
public class Triangulator
{
    private List<Vector2> points = new List<Vector2>();

    public Triangulator(ZVertex[] polygon)
    {
        // Newell's normal gives the polygon's plane; dropping its largest axis flattens the polygon.
        Vector3 n = Vector3.zero;
        for (int i = 0; i < polygon.Length; i++)
        {
            Vector3 a = polygon[i].vertex;
            Vector3 b = polygon[(i + 1) % polygon.Length].vertex;
            n.x += (a.y - b.y) * (a.z + b.z);
            n.y += (a.z - b.z) * (a.x + b.x);
            n.z += (a.x - b.x) * (a.y + b.y);
        }

        float ax = Mathf.Abs(n.x);
        float ay = Mathf.Abs(n.y);
        float az = Mathf.Abs(n.z);
        foreach (ZVertex v in polygon)
        {
            // Ties favour x, then y. For a square in the plane z = 2, the normal lies along z, so
            // (x, y) is kept.
            if (ax >= ay && ax >= az)
            {
                points.Add(new Vector2(v.y, v.z));
            }
            else if (ay >= az)
            {
                points.Add(new Vector2(v.z, v.x));
            }
            else
            {
                points.Add(new Vector2(v.x, v.y));
            }
        }
    }

    // Indices into the polygon, three per triangle, each triangle wound against the polygon's
    // own order (the caller reverses the list).
    public int[] Triangulate()
    {
        List<int> indices = new List<int>();
        int nv = points.Count;
        // Fewer than three points give an empty array.
        if (nv < 3)
        {
            return indices.ToArray();
        }

        // Twice the signed area, by the shoelace formula. Its sign is the projected ring's
        // winding, so IsEar can accept convex corners either way; the square
        // (0,0),(1,0),(1,1),(0,1) sums to 2, giving sign +1.
        float area = 0f;
        for (int p = nv - 1, q = 0; q < nv; p = q++)
        {
            area += points[p].x * points[q].y - points[q].x * points[p].y;
        }

        float sign = area < 0f ? -1f : 1f;

        // V holds the polygon indices still in the ring; u, v and w are positions in V, not in
        // points.
        List<int> V = new List<int>(nv);
        for (int i = 0; i < nv; i++)
        {
            V.Add(i);
        }

        // Each pass around the ring must clip an ear; a ring that yields none is degenerate.
        int count = 2 * nv;
        // The first corner tried is (last, 0, 1), because v starts at the last position.
        for (int v = nv - 1; nv > 2;)
        {
            if (count-- <= 0)
            {
                // When the budget runs out, the triangles found so far are returned.
                break;
            }

            // u wraps to 0 once a removal has shortened the ring past it.
            int u = v < nv ? v : 0;
            v = u + 1 < nv ? u + 1 : 0;
            int w = v + 1 < nv ? v + 1 : 0;

            if (IsEar(V, u, v, w, sign))
            {
                // Written as w, v, u, the reverse of the ring order.
                indices.Add(V[w]);
                indices.Add(V[v]);
                indices.Add(V[u]);
                // Only the ear's tip leaves the ring; the next corner tested begins at the vertex
                // that followed it.
                V.RemoveAt(v);
                nv--;
                // The budget resets, giving each ring size two full passes.
                count = 2 * nv;
            }
        }

        return indices.ToArray();
    }

    private bool IsEar(List<int> V, int u, int v, int w, float sign)
    {
        Vector2 a = points[V[u]];
        Vector2 b = points[V[v]];
        Vector2 c = points[V[w]];
        // Rejects reflex and collinear corners: the cross product, made positive for the ring's
        // winding, has to exceed float epsilon.
        if (Cross(a, b, c) * sign <= Mathf.Epsilon)
        {
            return false;
        }

        for (int p = 0; p < V.Count; p++)
        {
            if (p == u || p == v || p == w)
            {
                continue;
            }

            Vector2 pt = points[V[p]];
            // A remaining vertex inside the triangle or on its edges blocks the ear. The test is
            // linear per corner, so the whole run is cubic in the worst case.
            if (Cross(a, b, pt) * sign >= 0f && Cross(b, c, pt) * sign >= 0f && Cross(c, a, pt) * sign >= 0f)
            {
                return false;
            }
        }

        return true;
    }

    private static float Cross(Vector2 a, Vector2 b, Vector2 c)
    {
        // Twice the signed area of triangle a, b, c, positive when c lies left of a→b:
        // (0,0),(1,0),(0,1) gives 1.
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }
}
