/*
 * Data for one world mesh: its vertices, normals and polygons, the library mesh it was read from
 * in one of three formats, and the Unity mesh, submesh material indices and object made from it.
 */
using System.Collections.Generic;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Gamez.Mesh.Rc;
using UnityEngine;

public class ZMesh
{
    public ZVertex[] vertices;

    public ZNormal[] normals;

    public ZPolygon[] polygons;

    public MeshMw meshMW;

    public MeshNg meshPM;

    public MeshRc meshRC;

    // Some polygon has its unk bit set: a transparent mesh still collides.
    public bool semiCol;

    public bool vtx_bit;

    public bool usesTriangleStrips;

    public int realIndex;

    public Mesh finalMesh;

    public List<int> subMeshMaterialIndices;

    public GameObject meshGameObject;
}
