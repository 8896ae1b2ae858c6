using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds what the start builds, in a fresh engine, a fresh settings folder and, when asked, a small
// game folder of stand-in data files.
public static class Scene
{
    static Dictionary<FieldInfo, object> firstStatics;

    public static string NewFolder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "m3t_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    // A fresh engine and settings folder; returns the settings folder (Application.persistentDataPath).
    public static string Reset()
    {
        EngineLoop.Reset();
        // The game's statics start over, as in a new process: each goes back to its first value.
        if (firstStatics == null)
        {
            firstStatics = new Dictionary<FieldInfo, object>();
            foreach (Type type in typeof(Main).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!field.IsLiteral && !field.IsInitOnly && !type.ContainsGenericParameters)
                    {
                        firstStatics[field] = field.GetValue(null);
                    }
                }
            }
        }

        foreach (KeyValuePair<FieldInfo, object> first in firstStatics)
        {
            first.Key.SetValue(null, first.Value);
        }

        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
        return Application.persistentDataPath;
    }

    public static void WriteSettings(string gameFolder, string map = null, string extra = "")
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "unMech3Settings.json"),
            "{\"mech3GameLocation\":\"" + gameFolder + "\",\"map\":\"" + map + "\",\"chassis\":" + (int)Mech.Chassis.Madcat +
            ",\"playerName\":\"Tester\",\"team\":0,\"pmLocation\":\"\",\"usePMData\":false,\"soundVolume\":1,\"masterVolume\":1," +
            "\"appliedTorsoTwist\":10,\"torsoTwistMouseSens\":0.5,\"axisYsens\":1,\"bettyWeapons\":true,\"torsoAutoReturn\":false" + extra + "}");
    }

    // Builds the scene as the start does and runs frames until Main.Start has run.
    public static Main Start(int frames = 2)
    {
        Main main = Program.BuildScene();
        for (int i = 0; i < frames; i++)
        {
            EngineLoop.Frame();
        }

        return main;
    }

    // A mech set up from a new variant, as LoadWorld sets one up; the ids are items added to its left torso.
    public static Mech Spawn(Mech.Chassis chassis, int team, UnitEntity.ControlMode mode, Vector3 position, params int[] ids)
    {
        GameObject go = new GameObject("Mech");
        go.transform.position = position;
        Mech mech = go.AddComponent<Mech>();
        mech.variant = new Variant(chassis, true);
        Array.ForEach(ids, id => Critical.Add(mech.variant, Main.vault.GetFromID(id), Critical.MechPart.TorsoL, false));
        mech.chassis = mech.variant.chassis;
        mech.iff = IFF.teams[team];
        mech.controlMode = mode;
        mech.SetUp();
        return mech;
    }

    // A server on this machine, joined as the -server argument joins one.
    public static TcpListener Join(Main main)
    {
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        main.network.QuickJoin("127.0.0.1", ((IPEndPoint)server.LocalEndpoint).Port);
        return server;
    }

    // The values of the packets of one type that this machine has sent.
    public static List<int> Sent(NetWrapper.DataType type) => Main.reader.network.sentPackets.FindAll(p => p.type == (int)type).ConvertAll(p => p.intValue);

    // A private field of an object.
    public static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

    public static void Write(string folder, string file, string text)
    {
        string path = Path.Combine(folder, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
    }

    // A 1x1 PNG, base64.
    public const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg==";

    // A texture entry of a texture archive, the PNG as its data.
    public static string Tex(string name, string alpha, string stretch) =>
        "\"" + name + "\":{\"info\":{\"alpha\":\"" + alpha + "\",\"stretch\":\"" + stretch + "\"},\"data\":\"" + Png + "\"}";

    // A small game folder: sounds, interp, mech textures, motions, a mechlib with one model, and the
    // reader blocks, all in the stand-in's JSON form.
    public static string GameFolder()
    {
        string game = NewFolder();
        string zbd = Path.Combine(game, "zbd");
        Write(zbd, "soundsH.zbd", "[{\"name\":\"betty_gyro_ok.wav\",\"channels\":1,\"frequency\":22050,\"samples\":[0,0.5,-0.5,0]}]");
        Write(zbd, "interp.zbd", "{\"c1.gs\":[\"line\"]}");
        Write(zbd, "rmechtex.zbd", "{" + Tex("madcat", "None", "None") + "," + Tex("madcat_1", "Full", "None") + "}");
        Write(zbd, "motion.zbd", "{\"madcat_walk\":{\"parts\":[{\"name\":\"hip\",\"frames\":[{\"rotation\":[1,0,0,0],\"translation\":[0,1,0]},{\"rotation\":[0,0,1,0],\"translation\":[0,2,0]}]}]}}");
        Write(zbd, "mechlib.zbd", Mechlib);
        string dfn = "{\"tonnage\":75,\"torso_limits\":[90,-20,20]}";
        Write(zbd, "reader.zbd", "{\"sounds\":[],\"dfn_madcat\":" + dfn + ",\"dfn_orion\":" + dfn + "}");
        return game;
    }

    static string Node(string name, int mesh, string children, string parent) =>
        "{\"object3d\":{\"name\":\"" + name + "\",\"meshIndex\":" + mesh + ",\"children\":[" + children + "]" +
        (parent == null ? "" : ",\"parent\":" + parent) + ",\"transformation\":{\"rotation\":{},\"translation\":{\"y\":1}}}}";

    static readonly string Model =
        "{\"nodes\":[" + Node("madcat", -1, "1", null) + "," + Node("hip", -1, "2,3,4", "0") + "," + Node("torso", 0, "5,6,7,8", "1") + "," +
        Node("lfoot", -1, "", "1") + "," + Node("rfoot", -1, "", "1") + "," + Node("head", -1, "", "2") + "," + Node("larm", 0, "", "2") + "," + Node("rarm", 0, "", "2") + "," +
        Node("cockpit", -1, "", "2") + "]," +
        "\"meshes\":[{\"vertices\":[{\"x\":0,\"y\":0,\"z\":0},{\"x\":1,\"y\":0,\"z\":0},{\"x\":1,\"y\":1,\"z\":0},{\"x\":0,\"y\":1,\"z\":0}],\"normals\":[]," +
        "\"polygons\":[{\"vertexIndices\":[0,1,2],\"materialIndex\":0,\"uvCoords\":[{\"u\":0,\"v\":0},{\"u\":1,\"v\":0},{\"u\":1,\"v\":1}]}," +
        "{\"vertexIndices\":[0,1,2,3],\"materialIndex\":1}]}]}";

    static readonly string Mechlib =
        "{\"materials\":[{\"textured\":{\"texture\":\"madcat.tif\",\"specular\":0.5,\"flag\":0,\"pointer\":0}}," +
        "{\"colored\":{\"color\":{\"r\":255,\"g\":0,\"b\":0},\"alpha\":255,\"specular\":0}}]," +
        "\"items\":{\"mech_madcat.flt\":" + Model + ",\"mech_orion.flt\":" + Model + "}}";
}
