/*
 * Writes a small texture set, mechlib, motion file and settings into a fresh game folder, starts
 * the game and sets up the mech materials, then checks how those files become Unity objects.
 * MechModel builds a node tree with meshes and skin materials from mechlib and the loaded
 * textures. MaterialsFromDotNet and GetMaterial turn material records into Unity materials,
 * LoadTextures keys the textures, and GenerateClip turns a motion into a clip. Each test calls
 * Load first, because Load also sets the zbd folder the later calls read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Mech3DotNet.Types.Gamez.Materials;
using UnityEngine;
using Xunit;
using Material = UnityEngine.Material;

// Mech models, materials, textures and animation clips, on a small mechlib, texture and
// motion file loaded as the start loads them.
public class ModelTests
{
    /// <summary>
    /// "R" with the invariant culture writes a double that parses back to the same value, always
    /// with a dot, so the JSON stays valid under any locale.
    /// </summary>
    static string Num(double d) => d.ToString("R", CultureInfo.InvariantCulture);

    /// <summary>
    /// Every corner uses normal 0, the mesh's only normal; uvs, when given, is a JSON fragment that
    /// starts with a comma.
    /// </summary>
    static string Poly(int mat, string corners, string uvs = "") =>
        "{\"materialIndex\":" + mat + ",\"vertexIndices\":[" + corners + "],\"normalIndices\":[" +
        string.Join(",", corners.Split(',').Select(c => "0")) + "]" + uvs + "}";

    /// <summary>
    /// transformation, like uvs in Poly, is a fragment that must start with a comma.
    /// </summary>
    static string Node(string name, int mesh, string children, string transformation = "") =>
        "{\"object3d\":{\"name\":\"" + name + "\",\"meshIndex\":" + mesh + ",\"flags\":1,\"children\":[" + children + "]" + transformation + "}}";

    // A root, a hip moved by (1,2,3), a torso turned 90 degrees about Y carrying the mesh, and a
    // head. The mesh: a triangle and a nonagon of material 0, a quad of material 1 (coloured) and
    // a triangle of material 2, all corners on the unit circle in the XY plane.
    static string Mechlib()
    {
        // Nine corners at 40-degree steps on the unit circle with z = 0; corner i is (cos 40i°,
        // sin 40i°).
        string verts = string.Join(",", Enumerable.Range(0, 9).Select(i =>
            "{\"x\":" + Num(Math.Cos(i * Math.PI * 2 / 9)) + ",\"y\":" + Num(Math.Sin(i * Math.PI * 2 / 9)) + ",\"z\":0}"));
        string model = "{\"nodes\":[" + Node("madcat", -1, "1") + "," +
            Node("hip", -1, "2", ",\"transformation\":{\"rotation\":{},\"translation\":{\"x\":1,\"y\":2,\"z\":3}}") + "," +
            Node("torso", 0, "3", ",\"transformation\":{\"rotation\":{\"y\":" + Num(Math.PI / 2) + "},\"translation\":{}}") + "," +
            Node("head", -1, "") + "],\"meshes\":[{\"vertices\":[" + verts + "],\"normals\":[{\"x\":0,\"y\":1,\"z\":0}],\"polygons\":[" +
            Poly(0, "0,1,2", ",\"uvCoords\":[{\"u\":0,\"v\":0},{\"u\":1,\"v\":0},{\"u\":1,\"v\":0.25}]") + "," + Poly(1, "0,1,2,3") + "," +
            Poly(0, "0,1,2,3,4,5,6,7,8") + "," + Poly(2, "0,4,8") + "]}]}";
        return "{\"materials\":[{\"textured\":{\"texture\":\"madcat.tif\",\"specular\":1}}," +
            "{\"colored\":{\"color\":{\"r\":255,\"g\":0,\"b\":0},\"alpha\":255}},{\"textured\":{\"texture\":\"ARM.tif\"}}]," +
            "\"items\":{\"mech_madcat.flt\":" + model + "}}";
    }

    /// <summary>
    /// Set by Load, so later LoadTextures calls in a test read the same folder.
    /// </summary>
    static string zbd;

    static Main Load()
    {
        Scene.Reset();
        string game = Scene.GameFolder();
        zbd = Path.Combine(game, "zbd");
        // Six numbered skins each for madcat and arm; madcat_1 to madcat_6 later become the
        // variant textures keyed 1 to 6.
        string skins = string.Concat(Enumerable.Range(1, 6).Select(i => "," + Scene.Tex("madcat_" + i, "Full", "None") + "," + Scene.Tex("arm_" + i, "None", "Vertical")));
        Scene.Write(zbd, "rmechtex.zbd", "{" + Scene.Tex("MadCat", "None", "None") + "," + Scene.Tex("arm", "Simple", "Horizontal") + skins + "}");
        // Two world folders: w1 gives the materials test its own textures, and w2 gives the
        // world's.
        Scene.Write(zbd, "w1/rtexture.zbd", "{" + Scene.Tex("Rock", "Full", "Both") + "}");
        Scene.Write(zbd, "w2/rtexture.zbd", "{" + Scene.Tex("sky", "None", "None") + "}");
        Scene.Write(zbd, "mechlib.zbd", Mechlib());
        // TORSO has four frames, tail matches no node, and madcat is the model root. Rotations are
        // stored with w first, so [2,0,0,0] becomes identity once normalised and [1,0,1,0] a
        // 90-degree turn about Y.
        Scene.Write(zbd, "motion.zbd", "{\"madcat_walk\":{\"parts\":[" +
            "{\"name\":\"TORSO\",\"frames\":[{\"rotation\":[2,0,0,0],\"translation\":[1,0,0]},{\"rotation\":[1,0,1,0],\"translation\":[0,1,0]}," +
            "{\"rotation\":[1,0,0,0],\"translation\":[0,3,0]},{\"rotation\":[1,0,0,0],\"translation\":[0,4,0]}]}," +
            "{\"name\":\"tail\",\"frames\":[{\"rotation\":[1,0,0,0],\"translation\":[0,0,0]}]}," +
            "{\"name\":\"madcat\",\"frames\":[{\"rotation\":[1,0,0,0],\"translation\":[0,0,0]}]}]}}");
        Scene.WriteSettings(game);
        Main main = Scene.Start();
        // The loading screen sets up the mech materials before it builds any mech.
        main.MechMaterialDataSetup();
        return main;
    }

    /// <summary>
    /// True when both quaternions give the same rotation; q and -q give a dot of -1, hence the
    /// absolute value.
    /// </summary>
    static bool Same(Quaternion a, Quaternion b) => Math.Abs(a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w) > 0.9999f;

    [Fact]
    public void MechModelBuildsNodesMeshesAndSkins()
    {
        Main main = Load();
        ZMaterial[] mats = main.mechMaterialsMW;
        GameObject model = Mech.MechModel(Mech.Chassis.Madcat, 0);
        Transform hip = model.transform.GetChild(0), torso = hip.GetChild(0), head = torso.GetChild(0);

        Assert.Null(model.transform.parent);
        // Mirrored across X, as all the game's data is.
        Assert.Equal(new Vector3(-1, 2, 3), hip.localPosition);
        // The torso's +90 degree turn about Y becomes -90 under the mirror.
        Assert.True(Same(Quaternion.Euler(0, -90, 0), torso.localRotation));
        Assert.False(head.gameObject.activeSelf);

        Mesh mesh = torso.GetComponent<MeshFilter>().sharedMesh;
        Vector3[] v = mesh.vertices;
        // The submesh index lists are read from a private field.
        List<int[]> subs = Scene.Field<List<int[]>>(mesh, "submeshes");
        // Every corner gets its own vertex; polygons are grouped by material in first-seen order.
        Assert.Equal(3 + 4 + 9 + 3, v.Length);
        // Worked count: material 0 holds the triangle (3 indices) and the nonagon fanned into 7
        // triangles (21), 24 in all. The quad gives 2 triangles (6), and material 2 one triangle
        // (3).
        Assert.Equal(new[] { 3 + 7 * 3, 2 * 3, 3 }, subs.Select(s => s.Length));
        // v[1] is the triangle's second corner, (cos 40°, sin 40°), with x negated by the mirror.
        Assert.Equal(-v[1].x, Math.Cos(Math.PI * 2 / 9), 4);
        // The nonagon's triangles cover its area, and all triangles wind the same way.
        float area = 0;
        List<float> turns = new List<float>();
        foreach (int[] s in subs)
        {
            for (int i = 0; i < s.Length; i += 3)
            {
                Vector3 c = Vector3.Cross(v[s[i + 1]] - v[s[i]], v[s[i + 2]] - v[s[i]]);
                turns.Add(Math.Sign(c.z));
                // In subs[0] the first three indices are the lone triangle, so i >= 3 sums only
                // the nonagon. Its expected area is 9 × ½ sin 40°, the nine centre triangles of a
                // regular nonagon of radius 1, which equals 4.5 sin(2π/9).
                area += s == subs[0] && i >= 3 ? c.magnitude / 2 : 0;
            }
        }

        Assert.Equal(4.5 * Math.Sin(Math.PI * 2 / 9), area, 4);
        // A single z sign across all cross products means every triangle winds the same way.
        Assert.Single(turns.Distinct());
        // The triangle's third UV, (1, 0.25), comes out as (1, 0.75), so v becomes 1 - v. uv[5]
        // belongs to the quad, which has no UVs, so it stays (0, 0).
        Assert.Equal(new Vector2(1, 0.75f), mesh.uv[2]);
        Assert.Equal(new Vector2(0, 0), mesh.uv[5]);
        Assert.All(mesh.normals, n => Assert.Equal(new Vector3(0, 1, 0), n));

        Material[] onTorso = torso.GetComponent<MeshRenderer>().materials;
        // One material per submesh, in material order 0, 1, 2.
        Assert.Equal(new[] { mats[0].finalMaterial, mats[1].finalMaterial, mats[2].finalMaterial }, onTorso);
        Assert.Equal(new Color(1, 0, 0), onTorso[1].color);
        Assert.Equal(Enumerable.Range(1, 6), mats[0].textured.zTex.variantTextures.Keys.OrderBy(k => k));
        Assert.Equal("madcat_3", mats[0].textured.zTex.variantTextures[3].name);

        Material[] skin3 = Mech.MechModel(Mech.Chassis.Madcat, 3).transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().materials;
        // Skin 3 swaps both textured materials for their skin-3 materials; the coloured one keeps
        // its final material.
        Assert.Equal(new[] { mats[0].skinMaterials[3], mats[1].finalMaterial, mats[2].skinMaterials[3] }, skin3);

        // A random skin is one of 1-6, the same for every material of the node.
        Material[] rnd = Mech.MechModel(Mech.Chassis.Madcat, -1).transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().materials;
        // The random skin is found by looking up rnd[0] among material 0's skins, and material 2
        // must use the same key.
        int k = mats[0].skinMaterials.Single(p => p.Value == rnd[0]).Key;
        Assert.InRange(k, 1, 6);
        Assert.Same(mats[2].skinMaterials[k], rnd[2]);
    }

    [Fact]
    public void MaterialsFindTexturesAndChooseDefaultsAndColliders()
    {
        Main main = Load();
        // The world gets w2's textures (sky), and the materials' own set is w1's (rock).
        main.world = new ZRoot { zTextures = Main.LoadTextures(zbd, "w2", "rtexture.zbd") };
        Dictionary<string, ZTexture> own = Main.LoadTextures(zbd, "w1", "rtexture.zbd");
        var source = new List<Mech3DotNet.Types.Gamez.Materials.Material>();
        // The names differ in case and extension from the keys: "Rock.TIF" is found as "rock" and
        // "sky.tga" as "sky", while "gone.tif" is found nowhere.
        foreach (string t in new[] { "Rock.TIF", "sky.tga", "madcat.tif", "gone.tif" })
        {
            source.Add(new Mech3DotNet.Types.Gamez.Materials.Material { textured = new TexturedMaterial { texture = t, specular = 1 } });
        }

        source.Add(new Mech3DotNet.Types.Gamez.Materials.Material { colored = new ColoredMaterial { color = new Mech3DotNet.Types.Color { r = 0, g = 128, b = 255 }, alpha = 100 } });
        ZMaterial[] mats = Main.MaterialsFromDotNet(source, own);

        // Own textures first, then the world's, then the mech textures; a missing one stays null.
        Assert.Same(own["rock"], mats[0].textured.zTex);
        Assert.Same(main.world.zTextures["sky"], mats[1].textured.zTex);
        Assert.Same(main.mechTexturesMW["madcat"], mats[2].textured.zTex);
        Assert.Null(mats[3].textured.zTex);
        Assert.Equal(0x3F800000u, mats[0].textured.terrainType);

        // One cache slot per material index; the second request for 0 returns the cached instance.
        Material[] cache = new Material[5];
        // Material 0's rock texture was loaded with alpha Full, so it gets a copy of the alpha
        // default. The madcat texture has no alpha and gets the opaque default.
        Material trans = main.GetMaterial(0, mats, cache), opaque = main.GetMaterial(2, mats, cache);
        Assert.Equal(Main.defaultMaterialAlpha.name + "(Clone)", trans.name);
        Assert.Equal(Main.defaultMaterial.name + "(Clone)", opaque.name);
        Assert.Same(trans, main.GetMaterial(0, mats, cache));
        // Material 3's texture is missing, so it gets no material.
        Assert.Null(main.GetMaterial(3, mats, cache));
        // Colour bytes are divided by 255: 128 gives 128/255 and alpha 100 gives 100/255.
        Assert.Equal(new Color(0, 128 / 255f, 1, 100 / 255f), main.GetMaterial(4, mats, cache).color);

        // Opaque meshes collide where the node allows it; transparent ones only with the unk bit.
        ZMesh mesh = new ZMesh { finalMesh = new Mesh() };
        // Builds a fresh node with the given intersect flag and applies the shared mesh with its
        // semiCol bit. The four calls pair opaque or transparent with each flag.
        Func<Material, bool, bool, ZNode> apply = (m, intersect, semiCol) =>
        {
            ZNode zn = new ZNode { obj = new ZObject3D { mesh_index = 0, flags = new ZNodeBitFlags { intersect_surface = intersect } }, unityOb = new GameObject() };
            mesh.semiCol = semiCol;
            Main.Object3d_ApplyMesh(zn, mesh, null, new[] { m });
            return zn;
        };
        Assert.NotNull(apply(opaque, true, false).unityOb.GetComponent<MeshCollider>());
        Assert.Null(apply(opaque, false, false).unityOb.GetComponent<MeshCollider>());
        Assert.Null(apply(trans, true, false).unityOb.GetComponent<MeshCollider>());
        ZNode glass = apply(trans, true, true);
        Assert.NotNull(glass.unityOb.GetComponent<MeshCollider>());
        // The transparent mesh that still collides stays on layer 0.
        Assert.Equal(0, glass.unityOb.layer);
    }

    [Fact]
    public void TexturesAreKeyedInLowerCaseWithAlphaAndClamping()
    {
        Main main = Load();
        // Keys are lower case, while the texture keeps its name as written, "MadCat".
        ZTexture madcat = main.mechTexturesMW["madcat"], arm = main.mechTexturesMW["arm"], arm1 = main.mechTexturesMW["arm_1"];
        Assert.Equal("MadCat", madcat.texture.name);
        // Traced from the Tex arguments: MadCat's "None" gives alpha None, while arm's "Simple"
        // and madcat_1's "Full" both give Full. The wrap follows the third argument: "None"
        // repeats both axes, "Horizontal" clamps U, "Vertical" clamps V and "Both" clamps both.
        Assert.Equal(new[] { ZTexture.AlphaMode.None, ZTexture.AlphaMode.Full, ZTexture.AlphaMode.Full },
            new[] { madcat.alpha, arm.alpha, main.mechTexturesMW["madcat_1"].alpha });
        Assert.Equal((TextureWrapMode.Repeat, TextureWrapMode.Repeat), (madcat.texture.wrapModeU, madcat.texture.wrapModeV));
        Assert.Equal((TextureWrapMode.Clamp, TextureWrapMode.Repeat), (arm.texture.wrapModeU, arm.texture.wrapModeV));
        Assert.Equal((TextureWrapMode.Repeat, TextureWrapMode.Clamp), (arm1.texture.wrapModeU, arm1.texture.wrapModeV));
        Texture2D rock = Main.LoadTextures(zbd, "w1", "rtexture.zbd")["rock"].texture;
        Assert.Equal((TextureWrapMode.Clamp, TextureWrapMode.Clamp), (rock.wrapModeU, rock.wrapModeV));
    }

    [Fact]
    public void MotionsBecomeOneSecondClipsWithStraightTangents()
    {
        Main main = Load();
        // The frames of the TORSO part, the first part written.
        List<Mech3DotNet.Types.Motion.MotionFrame<Quaternion, Vector3>> frames = main.motions["madcat_walk"].parts[0].frames;
        // Stored (w,x,y,z) is reordered and normalised, then mirrored across X with the translation.
        Assert.True(Same(Quaternion.identity, frames[0].rotation));
        // [1,0,1,0] normalises to a 90-degree turn about Y, which the mirror makes -90;
        // translation [1,0,0] becomes (-1,0,0).
        Assert.True(Same(Quaternion.Euler(0, -90, 0), frames[1].rotation));
        Assert.Equal(new Vector3(-1, 0, 0), frames[0].translation);

        // Built against a fresh model; the TORSO part finds the "torso" node even though the case
        // differs.
        AnimationClip clip = Main.GenerateClip(main.motions["madcat_walk"], Mech.MechModel(Mech.Chassis.Madcat).transform);
        var curves = Scene.Field<List<(string path, Type type, string prop, AnimationCurve curve)>>(clip, "curves");
        Assert.True(clip.legacy);
        // The part without a transform ("tail") is left out; the root's curves have an empty path.
        Assert.Equal(new[] { "hip/torso", "" }, curves.Select(c => c.path).Distinct());
        // The root's seven curves come in order: position x, y, z, then rotation x, y, z, w.
        Assert.Equal(new[] { "localPosition.x", "localPosition.y", "localPosition.z", "localRotation.x", "localRotation.y", "localRotation.z", "localRotation.w" },
            curves.Where(c => c.path == "").Select(c => c.prop));
        AnimationCurve y = curves.Single(c => c.path == "hip/torso" && c.prop == "localPosition.y").curve;
        // Frame i of four lands at i / 4 s, so the clip spans one second; the values are the
        // frames' translation y.
        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f }, y.keys.Select(k => k.time));
        Assert.Equal(new[] { 0f, 1f, 3f, 4f }, y.keys.Select(k => k.value));
        Assert.Equal(frames[1].rotation.y, curves.Single(c => c.path == "hip/torso" && c.prop == "localRotation.y").curve.keys[1].value);

        Main.SetCurveLinear(y);
        // SetCurveLinear sets each tangent to the slope towards the neighbouring key: 0 to 1 over
        // 0.25 s is 4, 1 to 3 is 8, and 3 to 4 is 4. The end keys take 0 on their open side.
        Assert.Equal(new[] { (0f, 4f), (4f, 8f), (8f, 4f), (4f, 0f) }, y.keys.Select(k => (k.inTangent, k.outTangent)));
    }
}
