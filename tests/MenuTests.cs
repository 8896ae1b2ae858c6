/*
 * Runs the menu's world loading end to end. Load writes the world files through WorldTests.World
 * plus a mission file, writes settings naming the map and starts the game. It then runs up to 1000
 * frames, until the UI reaches InGame and Main.loadingWorld is false. The tests then press Escape
 * or Eject and read the frame counts EngineLoop.Run reports.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// MainUI's menu part: the settings' world (or the link's area, after joining its server) loads with
// its first mission file; Escape leaves the world, then quits.
public class MenuTests
{
    static Main Load(string map)
    {
        string game = Scene.GameFolder();
        WorldTests.World(game);
        Scene.Write(Path.Combine(game, "zbd", "c1"), "readerm4.zbd", "{\"valves\":[]}");
        Scene.WriteSettings(game, map);
        Main main = Scene.Start();
        for (int f = 0; f < 1000 && (main.ui.stage != MainUI.Stage.InGame || Main.loadingWorld); f++)
        {
            EngineLoop.Frame();
        }

        return main;
    }

    [Fact]
    public void TheWorldLoadsItsFirstMissionAndEscapeLeavesThenQuits()
    {
        Scene.Reset();
        Main main = Load("c1");
        Assert.Equal("readerm3", main.cMap);
        GameObject player = main.playerMech.gameObject;

        Keyboard.current.Press(Key.Escape);
        EngineLoop.Frame();
        EngineLoop.Frame();
        Assert.True(main.world == null && player == null && main.ui.stage == MainUI.Stage.Menu);
        // Run returns the frames it ran: both run in the menu, but only one after the second
        // Escape, when the game quits.
        Assert.Equal(2, EngineLoop.Run(2));
        Keyboard.current.Press(Key.Escape);
        Assert.Equal(1, EngineLoop.Run(5));
    }

    [Fact]
    public void TheLinkJoinsItsServerLoadsItsAreaAndRespawnsTheEjectedPlayer()
    {
        Scene.Reset();
        HDock.entries.Clear();
        using TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        // The link carries the listener's port, which the system picked from port 0. Load(null)
        // writes no map, so the area comes from the link, and Pending shows that the game
        // connected.
        Main.URI = "mech3org://localhost:" + ((IPEndPoint)server.LocalEndpoint).Port + ":1:davion:4242:Pilot/";
        Main main = Load(null);
        Assert.True(server.Pending() && main.networked);
        Assert.Equal(("c1", "readerm3"), (main.cWorld, main.cMap));
        Mech player = main.playerMech;
        Assert.Equal(("davion", 1), (player.iff.shortName, main.mechs.Count));

        main.inputs.actions["Eject"].Press();
        EngineLoop.Frame();
        Assert.Contains(HDock.entries, e => e.Value == "Your mech doesn't like you. Or the other way around.");
        // The eject starts a five-second respawn timer; 320 frames exceed its 300.
        Assert.InRange(player.respawnTimer, 4.9f, 5f);
        EngineLoop.Run(320);
        Assert.True(player == null && main.playerMech != null);
        Assert.Same(Main.variantSelection[1], Main.lastMechlabVariant);
    }
}
