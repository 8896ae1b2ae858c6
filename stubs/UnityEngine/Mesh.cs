// Stand-in for the Unity engine: Mesh, kept as plain arrays; bounds, normals and tangents are computed.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Vector4[] _tangents = new Vector4[0];
        Vector2[] _uv = new Vector2[0];
        List<int[]> submeshes = new List<int[]> { new int[0] };

        public Bounds bounds { get; private set; }

        // Lowering the count drops the last submeshes; raising it adds empty ones.
        public int subMeshCount
        {
            get { return submeshes.Count; }
            set
            {
                while (submeshes.Count > value)
                {
                    submeshes.RemoveAt(submeshes.Count - 1);
                }

                while (submeshes.Count < value)
                {
                    submeshes.Add(new int[0]);
                }
            }
        }

        // The array properties copy, as Unity's do.
        public Vector3[] vertices
        {
            get { return (Vector3[])_vertices.Clone(); }
            set { _vertices = (Vector3[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])_normals.Clone(); }
            set { _normals = (Vector3[])value.Clone(); }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])_tangents.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])_uv.Clone(); }
            set { _uv = (Vector2[])value.Clone(); }
        }

        // The submesh must be below subMeshCount; the bounds are recalculated, as Unity does by default.
        public void SetTriangles(int[] triangles, int submesh)
        {
            submeshes[submesh] = (int[])triangles.Clone();
            RecalculateBounds();
        }

        public void RecalculateBounds()
        {
            var b = new Bounds(_vertices.Length > 0 ? _vertices[0] : Vector3.zero, Vector3.zero);
            foreach (Vector3 v in _vertices)
            {
                b.Encapsulate(v);
            }

            bounds = b;
        }

        // Each vertex gets the area-weighted sum of the faces around it; faces wind clockwise
        // seen from the front.
        public void RecalculateNormals()
        {
            var n = new Vector3[_vertices.Length];
            foreach (int[] t in submeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = _vertices[t[i]];
                    Vector3 face = Vector3.Cross(_vertices[t[i + 1]] - a, _vertices[t[i + 2]] - a);
                    n[t[i]] = n[t[i]] + face;
                    n[t[i + 1]] = n[t[i + 1]] + face;
                    n[t[i + 2]] = n[t[i + 2]] + face;
                }
            }

            for (int i = 0; i < n.Length; i++)
            {
                n[i].Normalize();
            }

            _normals = n;
        }

        // Tangents follow the direction of growing u over each face, made square to the
        // normal; w is -1 where the uv mapping is mirrored.
        public void RecalculateTangents()
        {
            var tan = new Vector3[_vertices.Length];
            var bitan = new Vector3[_vertices.Length];
            foreach (int[] t in submeshes)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int i1 = t[i], i2 = t[i + 1], i3 = t[i + 2];
                    Vector3 e1 = _vertices[i2] - _vertices[i1], e2 = _vertices[i3] - _vertices[i1];
                    Vector2 d1 = UV(i2) - UV(i1), d2 = UV(i3) - UV(i1);
                    float det = d1.x * d2.y - d2.x * d1.y;
                    if (det == 0f)
                    {
                        continue;
                    }

                    Vector3 s = (e1 * d2.y - e2 * d1.y) * (1f / det);
                    Vector3 u = (e2 * d1.x - e1 * d2.x) * (1f / det);
                    foreach (int k in new[] { i1, i2, i3 })
                    {
                        tan[k] = tan[k] + s;
                        bitan[k] = bitan[k] + u;
                    }
                }
            }

            _tangents = new Vector4[_vertices.Length];
            for (int i = 0; i < tan.Length; i++)
            {
                Vector3 n = i < _normals.Length ? _normals[i] : Vector3.zero;
                Vector3 tg = (tan[i] - n * Vector3.Dot(n, tan[i])).normalized;
                _tangents[i] = new Vector4(tg.x, tg.y, tg.z, Vector3.Dot(Vector3.Cross(n, tg), bitan[i]) < 0f ? -1f : 1f);
            }
        }

        Vector2 UV(int i)
        {
            return i < _uv.Length ? _uv[i] : new Vector2(0f, 0f);
        }
    }
}
