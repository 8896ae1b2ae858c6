using System;
using System.Collections.Generic;
using System.IO;
using Mech3AxInterop;
using Mech3DotNet;
using Mech3DotNet.Types.Gamez.Mesh.Mw;
using Mech3DotNet.Types.Gamez.Mesh.Ng;
using Mech3DotNet.Types.Gamez.Mesh.Rc;
using Mech3DotNet.Types.Nodes.Mw;
using Mech3DotNet.Types.Nodes.Pm;
using Mech3DotNet.Types.Nodes.Rc;
using Mech3DotNet.Zbd;
using SimpleJSON;
using UnityEngine;
using Material = UnityEngine.Material;
using Object = UnityEngine.Object;

// One world (c1, c2, ...) with its data, cached per world: a reload reuses the read archives,
// meshes, materials and textures, and only the node objects are built anew.
// Reader data (zbd/<world>/reader.zbd, the mission's zbd/<world>/<mission>.zbd), JSON per block:
//   nets "reg_*", "ainet_*", "waynet_*": {"nodes":[{"name":"MSG_MISSION_START", "pos":[x,y,z], "links":[1,...]},...]}
//   mission "valves": ["<valve that is on>",...]
//   mission "units": [{"chassis":"Madcat", "team":1, "pos":[x,y,z], "angle":90},...]
//   mission "turrets": [{"nodes":["<node>"], "health":100},...]
public class ZRoot
{
    private static Dictionary<string, ZRoot> _cache;

    public string worldName;
    public string zbdPath;
    public GameType worldType;

    public List<Mech3DotNet.Types.Gamez.Materials.Material> materialsDotNet;
    public List<NodeMw> nodesDotNet_mw;
    public List<NodePm> nodesDotNet_pm;
    public List<NodeRc> nodesDotNet_rc;
    public List<MeshMw> meshesDotNet_mw;
    public List<MeshNg> meshesDotNet_ng;
    public List<MeshRc> meshesDotNet_rc;

    public Wrapper.RawDataBlock[] rawWorldReaderData;
    public Wrapper.RawDataBlock[] readerMissionFile;
    public string abbreviatedMissionName;

    public Dictionary<int, ZNode> nodes;
    public ZMesh[] meshes;
    public ZMaterial[] materials;
    public Dictionary<string, ZTexture> zTextures;

    public AStar.Net reg_ionet;
    public AStar.Net waynet;

    // AI and region nets by "<reader file>/<block>".
    public Dictionary<string, AStar.Net> aiNets = new Dictionary<string, AStar.Net>();

    // The mission's valves that are on.
    public HashSet<string> valves = new HashSet<string>();

    private string _missionName;
    private List<AnimDef> _worldAnimation;
    private bool animRead;
    private Material[] _sceneMaterials;

    public static ZRoot GetCachedOrNew(string world)
    {
        Main rdr = Main.reader;
        string key = Path.Combine(rdr.mech3ZbdLocation, world);
        if (_cache == null)
        {
            _cache = new Dictionary<string, ZRoot>();
        }

        if (_cache.TryGetValue(key, out ZRoot root))
        {
            return root;
        }

        root = new ZRoot { worldName = world, zbdPath = rdr.mech3ZbdLocation };

        // The gamez.zbd tells which game the world is from: the other games' readers throw on it.
        try
        {
            GameZDataMw g = rdr.LoadGamezMw(world);
            root.worldType = GameType.Mw;
            root.materialsDotNet = g.materials;
            root.nodesDotNet_mw = g.nodes;
            root.meshesDotNet_mw = g.meshes;
        }
        catch (Exception)
        {
            try
            {
                GameZDataPm g = rdr.LoadGamezPm(world);
                root.worldType = GameType.Pm;
                root.materialsDotNet = g.materials;
                root.nodesDotNet_pm = g.nodes;
                root.meshesDotNet_ng = g.meshes;
            }
            catch (Exception)
            {
                GameZDataRc g = rdr.LoadGamezRc(world);
                root.worldType = GameType.Rc;
                root.materialsDotNet = g.materials;
                root.nodesDotNet_rc = g.nodes;
                root.meshesDotNet_rc = g.meshes;
            }
        }

        root.rawWorldReaderData = Wrapper.ReaderMain(Path.Combine(root.zbdPath, world, "reader.zbd"), root.worldType);
        _cache.Add(key, root);
        return root;
    }

    // The mission, named by its reader file ("readerm3"). Another mission reads its file (null
    // when there is none) and drops what the last one loaded.
    public string missionName
    {
        get { return _missionName; }
        set
        {
            if (value == _missionName)
            {
                return;
            }

            _missionName = value;
            readerMissionFile = null;
            abbreviatedMissionName = value != null && value.Length > 6 ? value.Substring(6) : null;
            waynet = null;
            aiNets.Clear();
            valves.Clear();
            if (value != null)
            {
                try
                {
                    readerMissionFile = Wrapper.ReaderMain(Path.Combine(zbdPath, worldName, value + ".zbd"), worldType);
                }
                catch (IOException)
                {
                    Debug.LogError("Mission file " + value + " not found.");
                }
            }
        }
    }

    // The world's animations from anim.zbd, read on first use; null when it could not be read.
    // Setting null (DeleteWorld) makes the next use read them anew.
    public List<AnimDef> worldAnimation
    {
        get
        {
            if (!animRead)
            {
                animRead = true;
                try
                {
                    Wrapper.RawDataBlock[] blocks = Wrapper.ReaderMain(Path.Combine(zbdPath, worldName, "anim.zbd"), worldType);
                    _worldAnimation = new List<AnimDef>(blocks.Length);
                    foreach (Wrapper.RawDataBlock b in blocks)
                    {
                        _worldAnimation.Add(new AnimDef(b.onlyFileName, JSON.Parse(b.dataAsText)));
                    }
                }
                catch (Exception ex)
                {
                    _worldAnimation = null;
                    Debug.LogError("anim.zbd: " + ex.Message);
                }
            }

            return _worldAnimation;
        }
        set
        {
            _worldAnimation = value;
            animRead = value != null;
        }
    }

    // The Unity materials made from materials, by the same index (Main.GetMaterial fills them).
    public Material[] sceneMaterials
    {
        get
        {
            if (_sceneMaterials == null && materials != null)
            {
                _sceneMaterials = new Material[materials.Length];
            }

            return _sceneMaterials;
        }
    }

    // A position [x, y, z] from reader data, mirrored as the world nodes are.
    public static Vector3 ReadPosition(JSONNode p)
    {
        Vector3 v = new Vector3(p[0], p[1], p[2]);
        return Main.mirrorData ? Vector3.Reflect(v, Vector3.right) : v;
    }

    // The net in that block; null when there is no such block.
    public static AStar.Net LoadNetPath(Wrapper.RawDataBlock[] data, string blockName)
    {
        Wrapper.RawDataBlock block = Wrapper.GetBlockEntry(data, blockName);
        if (block == null)
        {
            return null;
        }

        JSONNode json = JSON.Parse(block.dataAsText)["nodes"];
        AStar.Net net = new AStar.Net();
        List<AStar.Node> list = new List<AStar.Node>();
        foreach (JSONNode n in json.Children)
        {
            AStar.Node node = new AStar.Node(net, ReadPosition(n["pos"])) { name = n["name"] };
            list.Add(node);
            net.nodes.AddLast(node);
        }

        for (int i = 0; i < list.Count; i++)
        {
            foreach (JSONNode link in json[i]["links"].Children)
            {
                list[i].links.Add(list[link.AsInt]);
            }
        }

        return net;
    }

    // The AI nets ("ainet_*") of the mission, or with fromWorld the nets of that type in the
    // world's reader data (Region: "reg_*"). Nets already loaded are kept.
    public void LoadAINets(AStar.Net.NetType type = AStar.Net.NetType.AINet, bool fromWorld = false)
    {
        if (fromWorld)
        {
            LoadNets(rawWorldReaderData, worldName, type);
        }
        else
        {
            LoadNets(readerMissionFile, worldName + "/" + missionName, type);
        }
    }

    // The nets of that type in another reader file, e.g. "c1/readerm3" (for custom areas).
    public void LoadAINet_Specific(string path, AStar.Net.NetType type)
    {
        try
        {
            LoadNets(Wrapper.ReaderMain(Path.Combine(zbdPath, path + ".zbd"), worldType), path, type);
        }
        catch (IOException)
        {
            Debug.LogError("Reader file " + path + " not found.");
        }
    }

    private void LoadNets(Wrapper.RawDataBlock[] data, string source, AStar.Net.NetType type)
    {
        if (data == null)
        {
            return;
        }

        string prefix = type == AStar.Net.NetType.Region ? "reg_" : type == AStar.Net.NetType.AINet ? "ainet_" : "waynet_";
        foreach (Wrapper.RawDataBlock block in data)
        {
            string key = source + "/" + block.onlyFileName;
            if (block.onlyFileName.StartsWith(prefix) && !aiNets.ContainsKey(key))
            {
                AStar.Net net = LoadNetPath(data, block.onlyFileName);
                net.netType = type;
                aiNets.Add(key, net);
            }
        }
    }

    public void LoadValves()
    {
        valves.Clear();
        foreach (JSONNode v in MissionBlock("valves").Children)
        {
            valves.Add(v);
        }
    }

    // Offline: the mission's AI units, each a mech of its chassis' stock variant (a Vehicle has
    // no model or driver to build one from).
    public void LoadAIVehiclesAndMechs()
    {
        foreach (JSONNode u in MissionBlock("units").Children)
        {
            GameObject go = new GameObject("Mech");
            go.transform.position = ReadPosition(u["pos"]);
            go.transform.rotation = Quaternion.Euler(0f, u["angle"], 0f);
            Mech mech = go.AddComponent<Mech>();
            mech.variant = new Variant((Mech.Chassis) Enum.Parse(typeof(Mech.Chassis), (string) u["chassis"], true), true);
            mech.chassis = mech.variant.chassis;
            mech.iff = IFF.teams[u["team"]];
            mech.controlMode = UnitEntity.ControlMode.AI;
            mech.SetUp();
        }
    }

    // Offline: the mission's turrets, as structures that weapons can target and damage.
    public void LoadAITurrets()
    {
        JSONNode turrets = MissionBlock("turrets");
        if (turrets.Count > 0 && worldAnimation == null)
        {
            worldAnimation = new List<AnimDef>();
        }

        int i = 0;
        foreach (JSONNode t in turrets.Children)
        {
            string name = "turret_" + i++;
            AnimDef turret = WorldAnimation_FirstOf(name);
            if (turret == null)
            {
                turret = new AnimDef(name, t) { activation = AnimDef.AnimActivation.WeaponOrCollideHit };
                worldAnimation.Add(turret);
            }

            turret.Bind();
        }
    }

    // The block of the mission reader file, parsed; an empty node when there is none.
    private JSONNode MissionBlock(string blockName)
    {
        Wrapper.RawDataBlock block = readerMissionFile == null ? null : Wrapper.GetBlockEntry(readerMissionFile, blockName);
        return JSON.Parse(block == null ? "[]" : block.dataAsText);
    }

    public AnimDef WorldAnimation_FirstOf(string name)
    {
        return worldAnimation == null ? null : worldAnimation.Find(a => a.name == name);
    }

    // Removes the node objects and the waynet markers, and stops the
    // animations that move them. Meshes, materials and textures stay for the next load.
    public void ClearNodeData()
    {
        if (_worldAnimation != null)
        {
            foreach (AnimDef anim in _worldAnimation)
            {
                anim.Stop();
            }
        }

        if (nodes != null)
        {
            // The partition anchors go with the World node's object they are parented under.
            foreach (ZNode zn in nodes.Values)
            {
                Object.Destroy(zn.unityOb);
            }

            nodes = null;
        }

        foreach (GameObject gizmo in WorldWaynet.gizmos)
        {
            Object.Destroy(gizmo);
        }

        WorldWaynet.gizmos.Clear();
    }

    // Nodes that take no mesh lose the placeholder cube they were made with, and of each level of
    // detail only the nearest (range starting at 0) stays shown.
    public void CleanupHierarchy()
    {
        foreach (ZNode zn in nodes.Values)
        {
            if (zn.object3D == null || zn.object3D.mesh_index < 0)
            {
                Object.DestroyImmediate(zn.unityOb.GetComponent<MeshRenderer>());
                Object.DestroyImmediate(zn.unityOb.GetComponent<MeshFilter>());
            }

            if (zn.obj is ZLod lod && lod.range[0] > 0f)
            {
                zn.unityOb.SetActive(false);
            }
        }
    }
}
