// Stand-in for the Unity engine: colliders as world-space boxes, Physics.Raycast against them, LayerMask.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // The world-space box around the collider.
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }

        internal override void Kill()
        {
            EngineLoop.colliders.Remove(this);
            base.Kill();
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            // A rotated box is hit anywhere in the axis-aligned world box around its corners,
            // where Unity tests the rotated box itself.
            get { return transform.WorldBounds(new Bounds(center, size)); }
        }
    }

    public class MeshCollider : Collider
    {
        // Taken from the object's MeshFilter when the collider is added, as Unity does.
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            // A ray hits the whole box around the mesh here, where Unity tests the mesh's
            // triangles.
            get { return sharedMesh == null ? base.bounds : transform.WorldBounds(sharedMesh.bounds); }
        }
    }

    public static class Physics
    {
        // The nearest hit on the box of an enabled collider of an active object in the mask;
        // boxes holding the origin are not hit.
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            Vector3 d = direction.normalized;
            float best = maxDistance;
            foreach (Collider c in EngineLoop.colliders)
            {
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy
                    && Enter(c.bounds, origin, d, out float t, out Vector3 normal) && t <= best)
                {
                    best = t;
                    hitInfo = new RaycastHit { point = origin + d * t, normal = normal, collider = c };
                }
            }

            return hitInfo.collider != null;
        }

        // The distance to where the ray enters the box, and the normal of the face it enters by.
        static bool Enter(Bounds b, Vector3 o, Vector3 d, out float near, out Vector3 normal)
        {
            float[] n = new float[3];
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z };
            float[] mins = { b.min.x, b.min.y, b.min.z }, maxs = { b.max.x, b.max.y, b.max.z };
            float far = float.PositiveInfinity;
            bool inside = true;
            near = 0f;
            normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                bool outside = os[i] < mins[i] || os[i] > maxs[i];
                inside &= !outside;
                if (ds[i] == 0f)
                {
                    if (outside)
                    {
                        return false;
                    }

                    continue;
                }

                float t1 = (mins[i] - os[i]) / ds[i], t2 = (maxs[i] - os[i]) / ds[i];
                if (Math.Min(t1, t2) >= near)
                {
                    near = Math.Min(t1, t2);
                    Array.Clear(n);
                    n[i] = ds[i] > 0f ? -1f : 1f;
                }

                far = Math.Min(far, Math.Max(t1, t2));
            }

            normal = new Vector3(n[0], n[1], n[2]);
            return !inside && near <= far;
        }
    }

    public struct LayerMask
    {
        int mask;
        static string[] names;

        public static implicit operator int(LayerMask mask)
        {
            return mask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { mask = intVal };
        }

        // The layer names are the `layers:` list of ProjectSettings/TagManager.asset in the program's folder.
        public static int NameToLayer(string layerName)
        {
            if (names == null)
            {
                var list = new List<string>();
                bool inLayers = false;
                // The first call reads this file and throws if it is missing, where Unity reads no
                // file here.
                foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "ProjectSettings", "TagManager.asset")))
                {
                    string l = line.Trim();
                    if (inLayers && l.StartsWith("-"))
                    {
                        list.Add(l.Substring(1).Trim());
                    }
                    else
                    {
                        inLayers = l == "layers:";
                    }
                }

                names = list.ToArray();
            }

            return Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0)
                {
                    m |= 1 << layer;
                }
            }

            return m;
        }
    }
}
