using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class StartupTests
{
    static Main StartWithGame(string extra = "", string uri = null)
    {
        Scene.Reset();
        Main.URI = uri;
        Scene.WriteSettings(Scene.GameFolder(), null, extra);
        return Scene.Start();
    }

    [Fact]
    public void SettingsAreWrittenThenReadAndAMissingGameFolderOrPmDataFallsBack()
    {
        // The first start writes the default settings.
        string settings = Scene.Reset();
        Scene.Start();
        Assert.True(File.Exists(Path.Combine(settings, "unMech3Settings.json")));

        settings = Scene.Reset();
        string missing = Path.Combine(Scene.NewFolder(), "gone");
        Scene.WriteSettings(missing, null, ",\"usePMData\":true,\"pmLocation\":\"" + missing + "\",\"playerName\":\"Ann\"");
        Main main = Scene.Start();

        Assert.Equal("Ann", main.quickSettings.playerName);
        // No PM data where the settings say: PM is turned off and the settings are saved so.
        QuickSettings saved = JsonUtility.FromJson<QuickSettings>(File.ReadAllText(Path.Combine(settings, "unMech3Settings.json")));
        Assert.False(saved.usePMData);
        Assert.Equal("", saved.pmLocation);
        // The game folder falls back to two levels above the program's folder, which has no zbd folder.
        Assert.Equal(Application.dataPath + "/../..", main.mech3GameLocation);
        Assert.Contains("ZBD folder not found!", EngineLoop.guiTexts);
        Assert.DoesNotContain("Mech3 folder not found!", EngineLoop.guiTexts);
        EngineLoop.Click("Close");
        Assert.True(EngineLoop.Run(10) <= 2);
    }

    [Fact]
    public void GameDataLoadsAndALoadFailureShowsTheMessageAndQuits()
    {
        Scene.Reset();
        string game = Scene.GameFolder();
        string pm = Scene.GameFolder();
        Scene.Write(Path.Combine(pm, "zbd"), "motion.zbd", "not a motion archive");
        // A loose 16-bit mono .wav of 3 samples replaces the archive's sound of that name.
        File.WriteAllBytes(Path.Combine(game, "zbd", "betty_gyro_ok.wav"), [.. "RIFF"u8, 42, 0, 0, 0,
            .. "WAVEfmt "u8, 16, 0, 0, 0, 1, 0, 1, 0, 0x22, 0x56, 0, 0,
            0x44, 0xAC, 0, 0, 2, 0, 16, 0, .. "data"u8, 6, 0, 0, 0, 0, 0, 0, 0x40, 0, 0xC0]);
        Scene.WriteSettings(game, null, ",\"usePMData\":true,\"pmLocation\":\"" + pm + "\"");
        Main main = Scene.Start();

        Assert.Equal(game, main.mech3GameLocation);
        Assert.Equal(3, main.sounds["betty_gyro_ok"].clip.samples);
        Assert.Equal(2, main.mechTexturesPM.Count);
        // The PM motions are broken: the message shows a second later, and the program quits.
        int shown = MessageBox.shown.Count;
        for (int i = 0; i < 70; i++)
        {
            EngineLoop.Frame();
        }

        Assert.Equal(shown + 1, MessageBox.shown.Count);
        Assert.Equal(0, EngineLoop.Run(5));
    }

    [Fact]
    public void TeamsRegisterInOrderWithTheStancesStartSets()
    {
        StartWithGame();
        IFF T(string s) => IFF.teams[IFF.GetTeam(s)];

        Assert.Equal(("lhorse", "Team 7", "dshark"), (IFF.teams[0].shortName, T("kurita").info, IFF.teams[15].shortName));
        // Inner Sphere houses keep every clan as an enemy, which makes them the clan's enemies too.
        Assert.True(T("jaguar").IsEnemy(T("davion")));
        // Clans ally amongst one another, but the later rivalries override that on both sides.
        Assert.True(T("falcon").IsAllied(T("bear")));
        Assert.False(T("falcon").IsAllied(T("wolf")));
        // Comstar is neutral toward everyone, clans included.
        Assert.False(T("comstar").IsEnemy(T("jaguar")));
        // Pirates fight everyone, themselves too (free for all); a team is its own ally.
        Assert.True(T("pirate").IsEnemy(T("pirate")));
        Assert.True(T("lhorse").IsAllied(T("lhorse")));
    }

    [Fact]
    public void TheMultiplayerLinkFillsTheSettingsUnlessItsTeamIsUnknown()
    {
        Main main = StartWithGame("", "mech3org://host.example:7777:c1:nobody:42:Ann/");
        Assert.Null(NetWrapper.uriData);
        // Start went on past the link to its end.
        Assert.Equal(-1 - (1 << 10), Camera.main.cullingMask);

        main = StartWithGame("", "mech3org://host.example:7777:c1:FFA:42:Ann/");
        NetWrapper.WeldatraURI link = NetWrapper.uriData;
        Assert.Equal(("host.example", "7777", "c1", "42", "Ann"), (link.server, link.port, link.areaID, link.discordID, link.name));
        Assert.Equal("pirate", link.team.shortName);
        Assert.Equal("Ann", main.quickSettings.playerName);
        Assert.Equal(11, main.quickSettings.team);
    }

    [Fact]
    public void CommandLineModeJoinsTriesAdminLoginRunsTheBatchAndExits()
    {
        TcpListener server = new TcpListener(IPAddress.Loopback, 0);
        server.Start();
        try
        {
            int port = ((IPEndPoint) server.LocalEndpoint).Port;
            string home = Scene.NewFolder();
            string batch = Path.Combine(home, "batch.txt");
            File.WriteAllText(batch, "adminlogin pw2\nfire the lasers\n");
            string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            ProcessStartInfo info = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(dir, "Start.dll"), "-minimal", "-server:nosuchhost.invalid:1", "-server:localhost:" + port, "-adminlogin:admin:pw", "-readbatch:" + batch, "-exit" },
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = home
            };
            info.Environment["HOME"] = home;
            info.Environment["XDG_CONFIG_HOME"] = home;
            using Process p = Process.Start(info);
            var output = p.StandardOutput.ReadToEndAsync();
            var errors = p.StandardError.ReadToEndAsync();
            Assert.True(p.WaitForExit(60000), "the start did not exit");
            string[] lines = output.Result.Split('\n', StringSplitOptions.TrimEntries);

            Assert.Contains("Error: Could not connect to nosuchhost.invalid", lines);
            Assert.Contains("Error: Connected to localhost", lines);
            Assert.Contains("Error: Could not login as admin using the supplied credentials", lines);
            Assert.Contains("Unknown command: fire the lasers", lines);
            Assert.Equal("", errors.Result);
            Assert.Equal(0, p.ExitCode);
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void AxisHandlersTwistPitchAndThrottleThePlayerMech()
    {
        // The twist rate is capped at 10 (1 degree a frame); a negative Y sensitivity inverts the pitch.
        StartWithGame(",\"axisYsens\":-1,\"appliedTorsoTwist\":20");
        Mech m = Scene.Spawn(Mech.Chassis.Madcat, 0, UnitEntity.ControlMode.Player, Vector3.zero);
        EngineLoop.Frame();
        InputAction Act(string n) => Main.reader.inputs.actions[n];
        Act("Twist").SetValue(1f);
        Act("Pitch").SetValue(0.5f);
        EngineLoop.Frame();
        Assert.Equal((1f, -0.5f), (m.torsoTwist.x, m.torsoTwist.y));
        Act("Twist").SetValue(0f);
        Act("Pitch").SetValue(0f);
        Act("Mouse axis").SetValue(new Vector2(20, 0));
        EngineLoop.Frame();
        Assert.Equal(2f, m.torsoTwist.x, 3);
        Act("Mouse axis").SetValue(new Vector2(0, 0));

        // The slider sets the speed (its negative half forward), rests at 0 near the middle and is
        // clamped to -1..1.
        (float, float)[] slider = { (-0.5f, 7.5f), (0.5f, -4.5f), (0.01f, 0f), (-3f, 15f) };
        foreach ((float at, float speed) in slider)
        {
            Act("Throttle slider").SetValue(at);
            EngineLoop.Frame();
            Assert.Equal(speed, m.mNode.speedTarget);
        }

        // Escape quits once there is no UI.
        UnityEngine.Object.Destroy(MainUI.mainUI);
        EngineLoop.Frame();
        Keyboard.current.Press(Key.Escape);
        Assert.Equal(1, EngineLoop.Run(5));
    }

    [Fact]
    public void ChangeResRebuildsTheUIWithItsPrefabs()
    {
        Main main = StartWithGame();
        MainUI old = MainUI.mainUI;
        GameObject oldNios = old.NIOS;
        old.prefabs = new[] { new GameObject("Prefab") };
        main.StartCoroutine(main.ChangeRes(1));
        EngineLoop.Run(70);

        MainUI ui = MainUI.mainUI;
        Assert.True(ui && ui != old);
        Assert.False(old);
        Assert.False(oldNios);
        Assert.Same(old.gameObject, ui.gameObject);
        Assert.Same(old.prefabs, ui.prefabs);
    }
}
