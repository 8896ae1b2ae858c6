/*
 * Checks the mech lifecycle in a started game. Each test builds a fresh Main through Game, spawns
 * mechs with Scene.Spawn, then advances the engine with EngineLoop.Frame or EngineLoop.Run and
 * reads back state, callouts and sent packets. Networked tests open a listener with Scene.Join and
 * read packets back with Scene.Sent. They call main.network.ShutDown before the using block
 * disposes that listener. Static Main fields that the respawn test changes are put back at its
 * end, because later tests start from them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Mechs set up from variants, their states, death and score, camera modes and respawn.
public class MechTests
{
    // The game data loaded as the start does.
    static Main Game()
    {
        // Scene.Reset runs first so that objects left by an earlier test are gone before settings
        // are written. HDock.entries is cleared because Said searches the whole log, and an old
        // entry could make it pass.
        Scene.Reset();
        HDock.entries.Clear();
        Scene.WriteSettings(Scene.GameFolder());
        return Scene.Start();
    }

    /// <summary>
    /// True when any logged entry's Value matches the text exactly; it does not check how often or
    /// in what order.
    /// </summary>
    static bool Said(string text) => HDock.entries.Any(e => e.Value == text);

    [Fact]
    public void MechSetUpFromAVariantJoinsTheMechsAndDelRemovesIt()
    {
        Main main = Game();
        // The int is the team: the respawn test spawns on 5 and later finds IFF.teams[5] on the
        // mech.
        Mech mech = Scene.Spawn(Mech.Chassis.Madcat, 0, UnitEntity.ControlMode.Local, Vector3.zero);
        EngineLoop.Frame();
        Assert.Same(mech, main.playerMech);
        Assert.Same(mech, mech.variant.mechUser);
        // The torso is read before Del so it can be checked afterwards. A destroyed Unity object
        // compares equal to null, and that is how both the mech and its torso are shown to be
        // gone.
        Transform torso = mech.torso;
        mech.Del(false);
        // The frame lets the deletion take effect before the mech list and the null checks are
        // read.
        EngineLoop.Frame();
        Assert.DoesNotContain(mech, main.mechs);
        Assert.True(mech == null && torso == null);
    }

    [Fact]
    public void FallenMechGetsUpOnlyWithALegAndASecondDown()
    {
        Main main = Game();
        using TcpListener server = Scene.Join(main);
        Mech mech = Scene.Spawn(Mech.Chassis.Madcat, 0, UnitEntity.ControlMode.Local, Vector3.zero);
        EngineLoop.Frame();
        // Forcing the animator into FallenForward makes the mech fall; one frame later its torso
        // collider is off.
        mech.myAnimator.state = CustomAnimator.State.FallenForward;
        EngineLoop.Frame();
        Assert.False(mech.torsoCollider.enabled);
        // Asked straight away, getting up is refused and the state stays Fallen. After 60 frames
        // (one second at the 60 frames a second the update tests assume), the same request starts
        // GetUpForward and sends a GetUp packet.
        mech.state = Mech.State.GetUp;
        Assert.Equal(Mech.State.Fallen, mech.state);
        EngineLoop.Run(60);
        mech.state = Mech.State.GetUp;
        Assert.Equal(CustomAnimator.State.GetUpForward, mech.myAnimator.state);
        Assert.NotEmpty(Scene.Sent(NetWrapper.DataType.GetUp));
        // Seventy more frames let the get-up finish: the state is Normal again and the torso
        // collider is back on.
        EngineLoop.Run(70);
        Assert.Equal(Mech.State.Normal, mech.state);
        Assert.True(mech.torsoCollider.enabled);

        // Both legs gone: it falls and cannot get up.
        mech.variant.legLblownOff = mech.variant.legRblownOff = true;
        // Seventy frames let the legless mech fall. A GetUp request then leaves it Fallen and logs
        // the leg callout.
        EngineLoop.Run(70);
        mech.state = Mech.State.GetUp;
        Assert.Equal(Mech.State.Fallen, mech.state);
        Assert.True(Said("Leg actuator malfunction."));
        // Shut down before the listener from Scene.Join is disposed by the using block.
        main.network.ShutDown();
    }

    [Fact]
    public void DestroyedMechBurnsCollapsesAndCountsDefeatAndScore()
    {
        Main main = Game();
        using TcpListener server = Scene.Join(main);
        // Two local mechs and two online ones, on teams 3, 11 and 5; the callouts and camera modes
        // checked below change with these.
        Mech clanner = Scene.Spawn(Mech.Chassis.Madcat, 3, UnitEntity.ControlMode.Local, Vector3.zero);
        Mech pirate = Scene.Spawn(Mech.Chassis.Orion, 11, UnitEntity.ControlMode.Local, new Vector3(50, 0, 0));
        Mech davion = Scene.Spawn(Mech.Chassis.Orion, 5, UnitEntity.ControlMode.OnlinePlayer, new Vector3(0, 0, 300));
        Mech wolf = Scene.Spawn(Mech.Chassis.Madcat, 3, UnitEntity.ControlMode.OnlinePlayer, new Vector3(0, 0, -300));
        EngineLoop.Frame();

        // An AI mech starts outside the cockpit, so its death ejects no camera.
        Mech ai = Scene.Spawn(Mech.Chassis.Madcat, 0, UnitEntity.ControlMode.AI, new Vector3(90, 0, 0));
        // Destroying the AI mech leaves the main camera without a "Missile trail" child. The
        // camera test shows that this child appears with the Ejected camera.
        ai.state = Mech.State.Destroyed;
        Assert.Null(Camera.main.transform.Find("Missile trail"));

        // lastHit is set before the state change, so the death callout can name the killer, here a
        // team-5 Orion.
        clanner.lastHit = davion.unit;
        clanner.state = Mech.State.Destroyed;
        Assert.True(Said("Federal freeborn trash Orion just defeated you."));
        // Either line passes.
        Assert.True(Said("You've disgraced your bloodline.") || Said("Dezgra protocol initiated."));
        Assert.NotNull(clanner.torsoPolygons.Find("Fire"));
        Assert.Equal(CustomAnimator.State.Collapsed, clanner.myAnimator.state);
        // The team-3 local mech moves to the ThirdSide camera with a five-second respawn timer,
        // while the team-11 one below goes to Ejected.
        Assert.Equal(Mech.CameraMode.ThirdSide, clanner.cameraMode);
        Assert.Equal(5f, clanner.respawnTimer);

        pirate.lastHit = wolf.unit;
        pirate.state = Mech.State.Destroyed;
        Assert.True(Said("Comstar message: You should've paid that commission in time."));
        Assert.True(Said("Some furry named Madcat destroyed you."));
        Assert.Equal(Mech.CameraMode.Ejected, pirate.cameraMode);

        davion.lastHit = clanner.unit;
        davion.state = Mech.State.Destroyed;
        // The own client's record, found by myClientID, holds the counters checked below.
        NetBenchClient me = main.network.clients[main.network.myClientID];
        // Four mechs have died since the join, yet only two Destroyed packets are counted.
        Assert.Equal(2, Scene.Sent(NetWrapper.DataType.Destroyed).Count);
        // The four counters are compared as one array so a failure shows all of them; the test
        // name ties them to defeat and score.
        Assert.Equal(new[] { 1, 2, 1, 2 }, new[] { me.customInt1, me.customInt2, me.customInt5, me.customInt6 });
        main.network.ShutDown();
    }

    [Fact]
    public void CameraModesTorsoLockAndFootPlanting()
    {
        Main main = Game();
        Mech player = Scene.Spawn(Mech.Chassis.Madcat, 0, UnitEntity.ControlMode.Local, Vector3.zero);
        Mech remote = Scene.Spawn(Mech.Chassis.Orion, 5, UnitEntity.ControlMode.OnlinePlayer, new Vector3(50, 0, 0));
        EngineLoop.Frame();
        // In the starting first-person camera the own torso mesh is hidden, and the online mech
        // has no head-light flare.
        Assert.False(player.torsoMesh.enabled);
        Assert.Null(remote.headLightComponent.flare);
        // Leaving first person hides the cockpit and shows the torso mesh. Ejected then hangs a
        // "Missile trail" object under the main camera.
        player.cameraMode = Mech.CameraMode.ThirdSide;
        Assert.False(player.cockpit.gameObject.activeSelf);
        Assert.True(player.torsoMesh.enabled);
        player.cameraMode = Mech.CameraMode.Ejected;
        Transform trail = Camera.main.transform.Find("Missile trail");
        Assert.NotNull(trail);

        // Unlocking the torso puts the mouse and the reticle back where they were when it locked.
        Mouse.current.WarpCursorPosition(new Vector2(100, 200));
        player.torsoTwistLock = true;
        Mouse.current.WarpCursorPosition(new Vector2(400, 50));
        EngineLoop.Frame();
        player.torsoTwistLock = false;
        Assert.Equal(new Vector2(100, 200), Main.mousePosition);
        Assert.Equal(new Vector2(100, 200), MainUI.mainUI.reticle.savedMousePosition);

        // Standing, both feet are planted and keep their rotation while the body turns.
        Assert.True(player.footR_planted && player.footL_planted);
        // A 30-degree body turn, followed by a frame, leaves the planted right foot facing world
        // forward within 0.1 degree.
        player.transform.rotation = Quaternion.Euler(0, 30, 0);
        EngineLoop.Frame();
        Assert.True(Vector3.Angle(Vector3.forward, player.rFoot.forward) < 0.1f);

        // Walking, each foot lifts and steps down again.
        player.path = new List<Vector3> { player.transform.position + player.transform.forward * 1000f };
        bool rLifted = false, rReplanted = false, lLifted = false;
        for (int i = 0; i < 600; i++)
        {
            EngineLoop.Frame();
            // rReplanted is updated before rLifted, so it can only turn true on a frame after the
            // first lift, when the right foot is planted again.
            rReplanted |= rLifted && player.footR_planted;
            rLifted |= !player.footR_planted;
            lLifted |= !player.footL_planted;
        }
        Assert.True(rLifted && rReplanted && lLifted);
        // By the end of the walk the trail object has been destroyed, so it compares equal to
        // null.
        Assert.True(trail == null);
    }

    /// <summary>
    /// Deploys a half-deployed op point of the given team at (x, 0, z). angle is the facing a mech
    /// respawning there gets, as the 90 degrees checked below show.
    /// </summary>
    static void OpPoint(int team, float x, float z, bool selectable = true, bool contested = false, float angle = 0f)
    {
        new AreaAsset { iff = team, spawnLocation = new Vector3(x, 0, z), selectable = selectable, contested = contested, deployProgress = 0.5f, angle = angle }.ReDeploy(true);
    }

    [Fact]
    public void NetworkedPlayerRespawnsAtTheNearestFreeAlliedOpPointElseTheTeamIsDefeated()
    {
        Main main = Game();
        using TcpListener server = Scene.Join(main);
        // Respawn runs with the UI in its InGame stage.
        MainUI.mainUI.stage = MainUI.Stage.InGame;
        // variantSelection and lastMechlabVariant are static, so they are saved here and restored
        // at the end. Slot 1 becomes a Madcat variant, and the respawned mech's chassis shows that
        // this slot was used.
        Variant second = Main.variantSelection[1];
        Main.variantSelection[1] = new Variant(Mech.Chassis.Madcat, true);
        Main.lastMechlabVariant = Main.variantSelection[0];
        // Traced from the death point at the origin: (0, 60) is nearest but has the team-7 mech 40
        // units from it, (0, -30) is not selectable, (30, 0) is team 7's and (-40, -40) is
        // contested. The respawn therefore lands on team 6's point at (300, 0) rather than team
        // 5's at (600, 0), so team 6 counts as allied here.
        OpPoint(5, 0, 60);
        OpPoint(5, 0, -30, selectable: false);
        OpPoint(7, 30, 0);
        OpPoint(5, -40, -40, contested: true);
        OpPoint(6, 300, 0, angle: 90);
        OpPoint(5, 600, 0);
        Mech player = Scene.Spawn(Mech.Chassis.Orion, 5, UnitEntity.ControlMode.Local, Vector3.zero);
        Scene.Spawn(Mech.Chassis.Orion, 7, UnitEntity.ControlMode.OnlinePlayer, new Vector3(0, 0, 100));
        EngineLoop.Frame();

        player.state = Mech.State.Destroyed;
        // Up to 400 frames are allowed for the death and its five-second timer (300 frames). The
        // loop stops once the destroyed mech compares equal to null, and one more frame brings the
        // new playerMech.
        for (int i = 0; i < 400 && player != null; i++)
        {
            EngineLoop.Frame();
        }
        Assert.True(main.playerMech == null);
        EngineLoop.Frame();
        Mech next = main.playerMech;
        Assert.Equal(Mech.Chassis.Madcat, next.chassis);
        Assert.Same(IFF.teams[5], next.iff);
        Assert.Equal(new Vector3(300, 0, 0), next.transform.position);
        // Yaw is compared to two decimal places, since euler angles are read back through a
        // quaternion.
        Assert.Equal(90f, next.transform.rotation.eulerAngles.y, 2);
        Assert.NotEmpty(Scene.Sent(NetWrapper.DataType.Respawn));

        // No free allied op point left: the team is reported defeated.
        main.opPointNodes.ForEach(n => n.localAsset.selectable = false);
        next.state = Mech.State.Destroyed;
        for (int i = 0; i < 400 && next != null; i++)
        {
            EngineLoop.Frame();
        }
        EngineLoop.Frame();
        Assert.True(main.playerMech == null);
        NetBenchPacket defeat = main.network.sentPackets.Last();
        Assert.Equal((int)NetWrapper.DataType.TeamDefeat, defeat.type);
        Assert.Equal(5, defeat.intValue);
        main.network.ShutDown();
        Main.variantSelection[1] = second;
        Main.lastMechlabVariant = Main.variantSelection[0];
    }
}
