using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A world loaded and unloaded as the game does it, and where units are placed in it.
public class WorldTests
{
    static string V(float x, float y, float z) => "{\"x\":" + x + ",\"y\":" + y + ",\"z\":" + z + "}";
    static string P(int x, int y) => "{\"x\":" + x + ",\"y\":" + y + ",\"zMin\":0,\"zMax\":10}";

    static string O3(string name, int mesh, int parent, string part, string pos) =>
        "{\"object3d\":{\"name\":\"" + name + "\",\"meshIndex\":" + mesh + ",\"parent\":" + parent +
        (part == null ? "" : ",\"areaPartition\":" + part) + ",\"transformation\":{\"rotation\":{},\"translation\":" + pos + "}}}";

    static string Fog(string c, string r, string a) => "{\"fog\":{\"color\":[" + c + "],\"range\":[" + r + "],\"altitude\":[" + a + "]}}";

    // World c1: the world node (0) with 2x2 partitions; c1 (partition 0,0) holding the valley
    // "inout"; the horizon; a rock in partition 1,1. Missions m3 (fog, waynet, an AI Madcat) and
    // m2 (no fog entry, no waynet block).
    internal static void World(string game)
    {
        string c1 = Path.Combine(game, "zbd", "c1");
        Scene.Write(c1, "gamez.zbd", "{\"game\":\"Mw\",\"materials\":[{\"textured\":{\"texture\":\"rock.tif\"}}]," +
            "\"meshes\":[{\"vertices\":[" + V(0, 0, 0) + "," + V(1, 0, 0) + "," + V(1, 0, 1) + "],\"normals\":[],\"polygons\":[{\"vertexIndices\":[0,1,2],\"materialIndex\":0}]}]," +
            "\"nodes\":[{\"world\":{\"name\":\"world1\",\"area\":{\"left\":0,\"top\":256,\"right\":512,\"bottom\":0},\"partitions\":[[" +
            P(0, 256) + "," + P(256, 256) + "],[" + P(0, 0) + "," + P(256, 0) + "]]}}," +
            O3("c1", -1, 0, "{\"x\":0,\"y\":0}", V(0, 0, 0)) + "," + O3("inout", 0, 1, null, V(1, 0, 0)) + "," +
            O3("horizon", 0, 0, null, V(0, 50, 0)) + "," + O3("rock", 0, 0, "{\"x\":1,\"y\":1}", V(200, 2, 30)) + "]}");
        Scene.Write(c1, "rtexture.zbd", "{" + Scene.Tex("rock", "None", "None") + "}");
        Scene.Write(c1, "reader.zbd", "{\"world\":[{\"m3\":" + Fog("0.5,0.25,0.125", "10,900", "5,60") + ",\"defaults\":" + Fog("0.1,0.2,0.3", "0,500", "0,40") + "}]," +
            "\"waynet_3\":{\"nodes\":[{\"name\":\"MSG_MISSION_START\",\"pos\":[10,0,20],\"links\":[1]},{\"name\":\"ridge\",\"pos\":[300,0,0],\"links\":[0,2]}," +
            "{\"name\":\"pass\",\"pos\":[0,0,400],\"links\":[1]}]}}");
        Scene.Write(c1, "readerm3.zbd", "{\"valves\":[\"power\"],\"units\":[{\"chassis\":\"Madcat\",\"team\":1,\"pos\":[0,0,400],\"angle\":90}]}");
    }

    static object Global(string n) =>
        ((Dictionary<string, object>)typeof(Shader).GetField("globals", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[n];

    static List<MainUI.Stage> stages;
    static string nios;
    static int readyFrame, doneFrame;

    // Runs frames until the load has ended, noting the stages, the longest NIOS text and when the
    // world became ready and when loading cleared.
    static void RunLoad(Main main)
    {
        stages = new List<MainUI.Stage>();
        nios = "";
        for (int f = 0; f < 1000 && (f < 2 || Main.loadingWorld || main.ui.stage == MainUI.Stage.WorldReady); f++)
        {
            EngineLoop.Frame();
            if (stages.Count == 0 || stages[^1] != main.ui.stage)
            {
                stages.Add(main.ui.stage);
                readyFrame = main.ui.stage == MainUI.Stage.WorldReady ? f : readyFrame;
            }

            string t = main.ui.NIOS.transform.GetChild(1).GetComponent<Text>().text;
            nios = t.Length > nios.Length ? t : nios;
            doneFrame = Main.loadingWorld ? f + 1 : doneFrame;
        }
    }

    // The settings name world c1 (with the extra zbd files given); MainUI picks its first mission file, readerm3, and starts the load.
    static Main Boot(params (string file, string text)[] files)
    {
        Scene.Reset();
        string game = Scene.GameFolder();
        World(game);
        foreach ((string file, string text) in files)
        {
            Scene.Write(Path.Combine(game, "zbd"), file, text);
        }

        Scene.WriteSettings(game, "c1");
        Main main = Scene.Start(0);
        EngineLoop.Frame();
        Main.variantSelection[0] = new Variant(Mech.Chassis.Madcat, true) { name = "Striker" };
        RunLoad(main);
        return main;
    }

    static ZNode Node(Main main, string name) => main.world.nodes.Values.First(n => n.name == name);

    [Fact]
    public void LoadWorldBuildsTheWorldAndSpawnsThePlayer()
    {
        Main main = Boot();
        ZRoot w = main.world;
        Assert.Equal(new[] { MainUI.Stage.LoadWorld, MainUI.Stage.WorldReady, MainUI.Stage.InGame }, stages);
        Assert.InRange(doneFrame - readyFrame, 59, 62);

        // Nodes in their hierarchy, top-level ones under their partitions; meshes and materials.
        ZWorld zw = w.nodes[0].zWorld;
        GameObject rock = Node(main, "rock").unityOb, c1 = Node(main, "c1").unityOb;
        Assert.Same(zw.partitions[1][1].partitionCenter.transform, rock.transform.parent);
        Assert.Same(w.nodes[0].unityOb.transform, zw.partitions[1][1].partitionCenter.transform.parent);
        Assert.Equal(new Vector3(-200, 2, 30), rock.transform.position);
        Assert.Same(w.meshes[0].finalMesh, rock.GetComponent<MeshFilter>().sharedMesh);
        Assert.Equal(new[] { w.sceneMaterials[0] }, rock.GetComponent<MeshRenderer>().materials);
        Assert.NotNull(w.sceneMaterials[0]);
        Assert.Null(c1.GetComponent<MeshRenderer>());

        // Seams: 15 copies out from each side, and corner chains off the first and last rows.
        List<Transform> seams = w.nodes[0].unityOb.transform.Cast<Transform>().ToList();
        Assert.Equal(120, seams.Count(t => t.name == "Border partition"));
        Assert.Equal(900, seams.Count(t => t.name == "Corner partition"));
        Assert.Contains(seams, t => t.name == "Border partition" && t.position.Equals(new Vector3(256, 0, 256)));

        // The mission's waynet (mirrored), the mission's fog, horizon and valley.
        Assert.Equal(new[] { "MSG_MISSION_START", "pass", "ridge" }, w.waynet.sortedNodes.Keys);
        Assert.Equal(new[] { "MSG_MISSION_START", "pass" }, w.waynet.sortedNodes["ridge"].links.Select(n => n.name));
        Assert.Contains(WorldWaynet.gizmos, g => g.name == "OP Point ridge" && g.transform.position.Equals(new Vector3(-300, 0, 0)));
        Assert.Equal(new Color(0.5f, 0.25f, 0.125f), Global("_FogColor"));
        Assert.Equal(new Color(0.5f, 0.25f, 0.125f), Camera.main.backgroundColor);
        Assert.Equal(900f, Global("_FogEnd"));
        Assert.Equal((Vector4)new Vector2(5, 60), Global("_FogAltitude"));
        GameObject horizon = Node(main, "horizon").unityOb;
        Camera.main.transform.position = new Vector3(40, 9, -70);
        EngineLoop.Frame();
        Assert.Equal((40f, 50f, -70f), (horizon.transform.position.x, horizon.transform.position.y, horizon.transform.position.z));
        Assert.False(Node(main, "inout").unityOb.activeSelf);

        // The available chassis (the reader has Madcat and Orion) were built and removed; the
        // player has the last mech-lab variant on team 0, saved as LastMadcat.json; the AI unit.
        Assert.Equal(new[] { Mech.Chassis.Orion, Mech.Chassis.Madcat }.OrderBy(c => c), Mech.mechDefinitions.Keys.OrderBy(c => c));
        Assert.Equal(2, main.mechs.Count);
        Mech player = main.playerMech;
        Assert.Equal(("Striker", Mech.Chassis.Madcat, IFF.teams[0]), (player.variant.name, player.chassis, player.iff));
        Assert.Equal((-10f, 20f), (player.mNode.transform.position.x, player.mNode.transform.position.z));
        Assert.Contains(main.mechs, m => m.iff == IFF.teams[1] && m.controlMode == UnitEntity.ControlMode.AI);
        Assert.Contains("\"Striker\"", File.ReadAllText(Path.Combine(Application.persistentDataPath, "LastMadcat.json")));

        // The NIOS text grew by each step, then was cleared.
        Assert.EndsWith("Neurohelmet interface initialized\nCallsign: Tester\nVitals optimal\n" + IFF.teams[0].title +
            " protocol\nPower curve optimal\nDeployment coordinates confirmed\nNavigation data initialized\nMission data initialized", nios);
        Assert.StartsWith("Targeting data init: " + Mech.ChassisLoreName((Mech.Chassis)31, IFF.teams[0].teamType) + "\n", nios);
        Assert.Equal(32, nios.Split('\n').Count(l => l.StartsWith("Targeting data init: ")));
        Assert.False(main.ui.NIOS.activeSelf);
    }

    [Fact]
    public void DeleteWorldRemovesItAndASecondLoadReusesTheCache()
    {
        Main main = Boot();
        ZRoot w = main.world;
        Mesh mesh = w.meshes[0].finalMesh;
        GameObject rock = Node(main, "rock").unityOb, mech = main.playerMech.gameObject, gizmo = WorldWaynet.gizmos.Last();
        AreaAsset op = new AreaAsset { spawnLocation = new Vector3(5, 0, 5) };
        op.ReDeploy(false);
        GameObject opObject = main.opPointNodes[0].gameObject;
        EngineLoop.Frame();
        Assert.Contains("OP 1: Neutral", EngineLoop.guiTexts);

        main.DeleteWorld();
        EngineLoop.Frame();
        Assert.True(rock == null && mech == null && gizmo == null && opObject == null);
        Assert.Empty(main.opPointNodes);
        Assert.Null(main.world);
        Assert.False(Main.loadingWorld);

        // Mission m2 has no fog entry (the defaults are used) and the world no waynet_2 block.
        Scene.Write(Path.Combine(Main.reader.mech3ZbdLocation, "c1"), "readerm2.zbd", "{\"valves\":[]}");
        main.cMap = "readerm2";
        main.StartCoroutine(main.LoadWorld());
        RunLoad(main);
        Assert.Same(w, main.world);
        Assert.Same(mesh, Node(main, "rock").unityOb.GetComponent<MeshFilter>().sharedMesh);
        Assert.NotSame(rock, Node(main, "rock").unityOb);
        Assert.Null(w.waynet);
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f), Global("_FogColor"));
        Assert.Single(main.mechs);

        // A mission code that names no waynet gets a start node at the origin.
        main.DeleteWorld();
        Scene.Write(Path.Combine(Main.reader.mech3ZbdLocation, "c1"), "readerb1.zbd", "{\"valves\":[]}");
        main.cMap = "readerb1";
        main.StartCoroutine(main.LoadWorld());
        RunLoad(main);
        Assert.Equal(new[] { "MSG_WAYNET_START" }, w.waynet.sortedNodes.Keys);
        Assert.Equal((2, Vector3.zero), (w.waynet.nodes.Count, w.waynet.nodes.First.Value.position));
    }

    // Mission m3's start sequence turns the rock and lifts it by 10 over a second; "gate" waits on
    // the valve "gate", which m3 leaves off; the world's script calls the gate and hides the horizon.
    [Fact]
    public void WorldAnimationsRunUnlessTheirValveIsOffAndTheScriptHidesANode()
    {
        Main main = Boot(("interp.zbd", "{\"c1.gs\":[\"anim gate\",\"hide horizon\"]}"), ("c1/anim.zbd",
            "{\"start_single_player_m3\":{\"nodes\":[\"rock\"],\"events\":[{\"at\":0,\"type\":\"ObjectMotion\",\"node\":\"rock\",\"translate\":[0,10,0],\"rotate\":[0,90,0],\"time\":1}]}," +
            "\"gate\":{\"nodes\":[\"c1\"],\"prereqs\":[{\"valve\":\"gate\",\"active\":true}],\"events\":[{\"at\":0,\"type\":\"ObjectMotion\",\"node\":\"c1\",\"translate\":[0,5,0],\"time\":0}]}}"));
        AnimDef start = main.world.WorldAnimation_FirstOf("start_single_player_m3");
        GameObject rock = Node(main, "rock").unityOb, c1 = Node(main, "c1").unityOb;
        EngineLoop.Run(61);
        Assert.False(start.playing);
        Assert.Equal(new Vector3(-200, 12, 30), rock.transform.position);
        Assert.Equal(270f, rock.transform.rotation.eulerAngles.y, 2);
        Assert.Same(start, rock.GetComponent<ZAnimDefRefNode>().parentAnimDef);
        Assert.Equal(0f, c1.transform.localPosition.y);
        Assert.False(Node(main, "horizon").unityOb.activeSelf);
        // With the valve on, the same call runs it.
        main.world.valves.Add("gate");
        main.interp.Process("c1.gs");
        EngineLoop.Run(2);
        Assert.Equal(5f, c1.transform.localPosition.y);
    }

    [Fact]
    public void UnitsArePlacedOnStartNodesFreeNodesOpPointsAndAreaSpawnPoints()
    {
        Main main = Boot();
        GameObject t = new GameObject("t");

        // Offline: MSG_WAYNET_START first, else MSG_MISSION_START.
        main.MoveToFirstAvailNavNode(t);
        Assert.Equal(new Vector3(-10, 0, 20), t.transform.position);
        main.world.waynet.nodes.AddLast(new AStar.Node(main.world.waynet, new Vector3(1, 2, 3)) { name = "MSG_WAYNET_START" });
        main.MoveToFirstAvailNavNode(t);
        Assert.Equal(new Vector3(1, 2, 3), t.transform.position);

        // Networked: a random node at least 120 from every mech still standing (the player is at
        // the origin, the AI Madcat on "pass").
        main.network.running = true;
        for (int i = 0; i < 10; i++)
        {
            main.MoveToFirstAvailNavNode(t);
            Assert.Equal(new Vector3(-300, 0, 0), t.transform.position);
        }

        main.mechs.First(m => m != main.playerMech).state = Mech.State.Destroyed;
        HashSet<Vector3> seen = new HashSet<Vector3>();
        for (int i = 0; i < 40; i++)
        {
            Assert.True(main.MoveToRandomNode(t, IFF.teams[0], true));
            seen.Add(t.transform.position);
        }

        Assert.Equal(new[] { new Vector3(-300, 0, 0), new Vector3(0, 0, 400) }.ToHashSet(), seen);

        // With op points: the nearest one of this shard owned by this team or an ally.
        int shard = main.network.myShardChannel;
        IFF.teams[1].SetBelligerance(IFF.teams[0], IFF.Belligerance.Allied);
        IFF.teams[0].SetBelligerance(IFF.teams[1], IFF.Belligerance.Allied);
        IFF.teams[2].SetBelligerance(IFF.teams[0], IFF.Belligerance.Enemy);
        var assets = main.netBenchWrapper.customAreaAssets;
        (int shard, int iff, float x)[] ops = { (shard + 1, 0, 5), (shard, -1, 6), (shard, 2, 7), (shard, 1, 100), (shard, 0, 900) };
        for (int i = 0; i < ops.Length; i++)
        {
            assets[i] = new AreaAsset { pdu = new AreaAsset.PDU { shardChannel = ops[i].shard }, iff = ops[i].iff, spawnLocation = new Vector3(ops[i].x, 0, 0), angle = 45 };
        }

        assets[4].ReDeploy(false);
        t.transform.position = Vector3.zero;
        Assert.True(main.MoveToRandomNode(t, IFF.teams[0], true));
        Assert.Equal((new Vector3(100, 0, 0), Quaternion.Euler(0, 45, 0)), (t.transform.position, t.transform.rotation));
        IFF lone = new IFF("Lone", "Lone", "LN", IFF.TeamType.Mercenary);
        Assert.False(main.MoveToRandomNode(t, lone));
        Assert.Equal(new Vector3(100, 0, 0), t.transform.position);

        // A custom area starts at its first spawn point.
        main.cCustomArea = new CustomAreaData { spawnPoints = new[] { new Vector3(7, 0, 8), new Vector3(9, 0, 10) } };
        main.MoveToFirstAvailNavNode(t);
        Assert.Equal(new Vector3(7, 0, 8), t.transform.position);
    }
}
