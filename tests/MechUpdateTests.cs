using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// The mech each frame: Mech.Update on mechs set up as Main.LoadWorld does, driven by the player's actions.
public class MechUpdateTests
{
    static Main Boot(bool networked = false)
    {
        Scene.Reset();
        string game = Scene.GameFolder();
        Scene.Write(Path.Combine(game, "zbd"), "soundsH.zbd", "[" + Snd("betty_gyro_ok") + "," + Snd("betty_medium_laser") + "," + Snd("betty_ppc") + "]");
        Scene.WriteSettings(game);
        Main main = Scene.Start();
        main.network.running = networked;
        GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        ground.transform.localScale = new Vector3(5000f, 1f, 5000f);
        return main;
    }

    // A 0.1 s sound.
    static string Snd(string n) => "{\"name\":\"" + n + ".wav\",\"channels\":1,\"frequency\":100,\"samples\":[0,0,0,0,0,0,0,0,0,0]}";

    static Mech Spawn(int team, float x, float z, UnitEntity.ControlMode mode, params int[] ids)
    {
        GameObject go = new GameObject("Mech");
        go.transform.position = new Vector3(x, 0f, z);
        Mech m = go.AddComponent<Mech>();
        m.variant = new Variant(Mech.Chassis.Madcat, true);
        foreach (int id in ids)
        {
            Critical.Add(m.variant, Main.vault.GetFromID(id), Critical.MechPart.TorsoL, false);
        }
        m.chassis = m.variant.chassis;
        m.iff = IFF.teams[team];
        m.controlMode = mode;
        m.SetUp();
        return m;
    }

    static Mech Player(params int[] ids) => Spawn(0, 0f, 0f, UnitEntity.ControlMode.Player, ids);
    static InputAction Act(string n) => Main.reader.inputs.actions[n];
    static void Tap(string n) { Act(n).Press(); EngineLoop.Frame(); Act(n).Release(); }
    static void Run(float s) { for (int i = 0; i < Mathf.RoundToInt(s * 60f); i++) { EngineLoop.Frame(); } }
    static void Hold(Mech m, float heat, float s) { for (int i = 0; i < Mathf.RoundToInt(s * 60f); i++) { m.heat = heat; EngineLoop.Frame(); } }
    static List<int> Sent(NetWrapper.DataType t) => Main.reader.network.sentPackets.FindAll(p => p.type == (int)t).ConvertAll(p => p.intValue);
    static int Said(string text) => HDock.entries.FindAll(e => e.Value == text).Count;

    // The betty callouts heard over s seconds, in order.
    static List<string> Listen(Mech m, float s)
    {
        List<string> heard = new List<string>();
        string last = null;
        for (int i = 0; i < Mathf.RoundToInt(s * 60f); i++)
        {
            EngineLoop.Frame();
            AudioSource voice = (AudioSource)typeof(Betty).GetField("source", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m.betty);
            string now = voice.isPlaying ? voice.clip.name : null;
            if (now != null && now != last) { heard.Add(now); }
            last = now;
        }
        return heard;
    }

    // Puts the mouse (and so the reticle) over a world point.
    static void AimAt(Vector3 p)
    {
        Camera cam = Camera.main;
        Vector3 l = cam.transform.InverseTransformPoint(p);
        float hh = l.z * (float)System.Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad), hw = hh * Screen.width / Screen.height;
        Mouse.current.WarpCursorPosition(new Vector2((l.x / hw + 1f) * Screen.width / 2f, (l.y / hh + 1f) * Screen.height / 2f));
    }

    [Fact]
    public void LosingTheEngineOrLifeSupportDestroysTheMech()
    {
        Boot();
        Mech a = Player(), b = Spawn(0, 50f, 0f, UnitEntity.ControlMode.Player), c = Spawn(0, 100f, 0f, UnitEntity.ControlMode.Player);
        a.variant.engine.hits = 1f;
        b.variant.lifeSupport.hits = 1f;
        EngineLoop.Frame();
        Assert.Equal(Mech.State.Destroyed, a.state);
        Assert.Equal(Mech.State.Destroyed, b.state);
        Assert.Equal(Mech.State.Normal, c.state);
    }

    [Fact]
    public void OverheatKillsAfter3sWithTheOverrideOnOr6sAfterTheForcedShutdown()
    {
        Boot();
        Mech m = Player();
        Tap("Heat override");
        Assert.True(m.shutdownOverride);
        Hold(m, 1000f, 2.9f);
        Assert.Equal(Mech.State.Normal, m.state);
        Hold(m, 1000f, 0.2f);
        Assert.Equal(Mech.State.Destroyed, m.state);
        Assert.True(m.power);

        Mech n = Spawn(0, 50f, 0f, UnitEntity.ControlMode.Player);
        Hold(n, 280f, 2.9f);
        Assert.True(n.forcedShutdown && n.power);
        Hold(n, 280f, 0.2f);
        Assert.False(n.power);
        Hold(n, 1000f, 5.9f);
        Assert.Equal(Mech.State.Normal, n.state);
        Hold(n, 1000f, 0.2f);
        Assert.Equal(Mech.State.Destroyed, n.state);
    }

    [Fact]
    public void FlushingCoolantTakesSinksTimesTheMultiplierOncePerPod()
    {
        Boot(true);
        Mech m = Player();
        EngineLoop.Frame();
        m.heat = 200f;
        Tap("Flush coolant");
        Assert.Equal(1, Said("Coolant pod missing or depleted."));
        Assert.True(m.heat > 199f);

        Critical pod = Critical.Add(m.variant, Main.vault.GetFromID(303), Critical.MechPart.TorsoL, false);
        m.heat = 200f;
        Tap("Flush coolant");
        Assert.InRange(m.heat, 200f - 10 * Main.heatMultiplier - 1f, 200f - 10 * Main.heatMultiplier);
        Assert.Equal(1, pod.customInt1);
        Assert.Single(Sent(NetWrapper.DataType.FlushCoolant));
        Tap("Flush coolant");
        Assert.Equal(2, Said("Coolant pod missing or depleted."));
    }

    [Fact]
    public void PowerAndMascToggleWithTheirPackets()
    {
        Boot(true);
        Mech m = Player(305);
        EngineLoop.Frame();
        Assert.Equal(15f, m.mNode.topForwardSpeed);
        Tap("Powerup");
        Tap("MASC toggle");
        Assert.False(m.power || m.mascEngaged);
        Tap("Powerup");
        Tap("MASC toggle");
        EngineLoop.Frame();
        Assert.True(m.power && m.mascEngaged);
        Assert.Equal(18f, m.mNode.topForwardSpeed);
        Tap("MASC toggle");
        Assert.False(m.mascEngaged);
        Assert.Single(Sent(NetWrapper.DataType.MASCon));
        Assert.Single(Sent(NetWrapper.DataType.MASCoff));
    }

    [Fact]
    public void LegsAreCountedEachFrameAndLosingBothTopplesTheMech()
    {
        Boot();
        Mech m = Player();
        EngineLoop.Frame();
        Assert.Equal(4, m.leftLegActuators);
        m.variant.criticals.FindAll(c => c.mechPart == Critical.MechPart.LegL && c.blueprint.specificType == CriticalBlueprint.SpecificType.Actuator).GetRange(0, 2).ForEach(c => c.hits = 1f);
        Run(0.1f);
        Assert.False(m.leftLegOK);
        Assert.True(m.rightLegOK);
        Assert.Equal(Mech.State.Normal, m.state);
        Assert.Equal(3f, m.mNode.topForwardSpeed);
        m.variant.PartBlowOff(Critical.MechPart.LegR);
        Run(0.1f);
        Assert.Equal(0, m.rightLegActuators);
        Assert.Equal(Mech.State.Fallen, m.state);
    }

    [Fact]
    public void ThrottleStepsSliderAndHeldAxisSetTheSpeed()
    {
        Boot();
        Mech m = Player();
        EngineLoop.Frame();
        float[] want = { 6f, 1.5f, 12f, 15f, -9f, 15f, 0f };
        string[] keys = { "Throttle 5", "Throttle 2", "Throttle 9", "Throttle max", "Throttle reverse", "Throttle reverse", "Throttle stop" };
        for (int i = 0; i < keys.Length; i++)
        {
            Tap(keys[i]);
            Assert.Equal(want[i], m.mNode.speedTarget, 3);
        }
        Assert.True(m.mNode.constantThrottle);
        Act("Throttle slider").SetValue(-0.5f);
        EngineLoop.Frame();
        Assert.Equal(7.5f, m.mNode.speedTarget, 3);
        Act("Throttle slider").SetValue(0.5f);
        EngineLoop.Frame();
        Assert.Equal(-4.5f, m.mNode.speedTarget, 3);
        Act("Throttle slider").Release();
        EngineLoop.Frame();
        Assert.Equal(0f, m.mNode.speedTarget);

        Act("Up down").SetValue(1f);
        Run(1f);
        Assert.Equal(15f, m.mNode.speedTarget);
        Assert.False(m.mNode.constantThrottle);
        Assert.True(m.transform.position.z > 1f);
        Act("Up down").Release();
        EngineLoop.Frame();
        Assert.Equal(0f, m.mNode.speedTarget);

        Tap("Powerup");
        Tap("Throttle max");
        Assert.Equal(0f, m.mNode.speedTarget);
    }

    [Fact]
    public void TurningFollowsTheStick()
    {
        Boot();
        Mech m = Player();
        Act("Left right").SetValue(-0.5f);
        Run(1f);
        Assert.True(m.mNode.leftNeed && !m.mNode.rightNeed);
        Assert.Equal(0.5f, m.mNode.turningSpeedStick);
        Assert.InRange(m.transform.localEulerAngles.y, 300f, 359f);
        Act("Left right").Release();
        EngineLoop.Frame();
        Assert.False(m.mNode.leftNeed);
    }

    [Fact]
    public void JumpJetsBurnAndRefillFuelAndWithoutFuelTheMechStaysDown()
    {
        Boot();
        Mech a = Player(302, 302), b = Spawn(0, 50f, 0f, UnitEntity.ControlMode.Player);
        EngineLoop.Frame();
        Act("Jump").Press();
        Run(0.5f);
        Assert.True(a.mNode.airborne && a.transform.position.y > 0.5f);
        Assert.InRange(a.jumpjetFuel, 1.3f, 1.45f);
        Assert.False(b.mNode.airborne);
        Assert.Equal(0f, b.transform.position.y);
        Act("Jump").Release();
        Run(4f);
        Assert.False(a.mNode.airborne);
        Assert.Equal(2f, a.jumpjetFuel);
    }

    [Fact]
    public void InstabilityKnocksTheMechOverAndEjectDestroysIt()
    {
        Boot();
        Mech m = Player();
        m.instability = 25f;
        Run(0.1f);
        Assert.Equal(Mech.State.Fallen, m.state);
        Assert.Equal(0f, m.instability);
        Tap("Eject");
        Assert.Equal(Mech.State.Destroyed, m.state);
    }

    [Fact]
    public void TheMechSnapsToTheGroundAndTheTorsoEasesBackInsideItsLimits()
    {
        Boot();
        Mech m = Spawn(0, 0f, 0f, UnitEntity.ControlMode.Player);
        m.transform.position = new Vector3(0f, -0.5f, 0f);
        m.torsoTwist = new Vector2(120f, -40f);
        EngineLoop.Frame();
        Assert.Equal(0f, m.transform.position.y, 3);
        Assert.InRange(m.torsoTwist.x, 90.1f, 119.9f);
        Assert.InRange(m.torsoTwist.y, -39.9f, -20.1f);
    }

    [Fact]
    public void FireModeAndNextAmmoWithItsPacket()
    {
        Boot(true);
        Mech one = Player(105, 201);
        Tap("Fire mode");
        Assert.Equal(UnitEntity.FireMode.Linked, one.fireMode);
        Tap("Fire mode");
        Assert.Equal(UnitEntity.FireMode.Group, one.fireMode);
        Tap("Next ammo");
        Assert.Empty(Sent(NetWrapper.DataType.ChangedAmmo));
        Player(105, 201, 201);
        Tap("Next ammo");
        Assert.Single(Sent(NetWrapper.DataType.ChangedAmmo));
    }

    [Fact]
    public void NextGroupOrWeaponSelectsAndCallsEachWeaponOutOnce()
    {
        Boot(true);
        Mech m = Player(101, 104, 101);
        m.variant.criticals.ForEach(c => c.group = Critical.Group.Two);
        EngineLoop.Frame();
        Tap("Next weapon");
        Assert.Equal(Critical.Group.Two, m.weaponGroup);
        Assert.Equal(new[] { "betty_medium_laser", "betty_ppc" }, Listen(m, 1f));
        for (int i = 0; i < 4; i++) { Tap("Next weapon"); }
        Assert.Equal(Critical.Group.One, m.weaponGroup);

        Tap("Fire mode");
        List<string> heard = new List<string>();
        for (int i = 0; i < 3; i++)
        {
            Tap("Next weapon");
            heard.AddRange(Listen(m, 0.5f));
        }
        Assert.Equal(new[] { "betty_ppc", "betty_medium_laser" }, heard);
        Assert.Same(m.weapons[0], m.currentWeapon);
        Assert.Equal(new[] { 1, 2, 0 }, Sent(NetWrapper.DataType.WeapSelect));
    }

    [Fact]
    public void TargetUnderTheReticlePastOwnPartsNextEnemyAndLosingItOffRadar()
    {
        Boot();
        Mech p = Player();
        Mech e1 = Spawn(1, 0f, 100f, UnitEntity.ControlMode.AI), e2 = Spawn(1, 30f, 100f, UnitEntity.ControlMode.AI);
        Spawn(0, -30f, 100f, UnitEntity.ControlMode.AI);
        EngineLoop.Frame();
        Vector3 at = e1.torsoCollider.bounds.center, cam = Camera.main.transform.position;
        p.unitColliderManager.parts.Find(u => u.mechPart == Critical.MechPart.ArmL).transform.position = Vector3.Lerp(cam, at, 0.05f);
        AimAt(at);
        Tap("Target under reticle");
        Assert.Same(e1.unit, p.target);
        Tap("Next Enemy");
        Assert.Same(e2.unit, p.target);
        Tap("Next Enemy");
        Assert.Same(e1.unit, p.target);
        AimAt(cam + Vector3.up * 100f + Vector3.forward);
        Tap("Target under reticle");
        Assert.Null(p.target);
        Tap("Next Enemy");
        e1.transform.position = new Vector3(0f, 0f, 2000f);
        EngineLoop.Frame();
        Assert.Null(p.target);
    }

    [Fact]
    public void ZellbrigenMarksATargetAnotherClanMechEngagesAsClaimed()
    {
        Boot();
        Mech p = Spawn(1, 0f, 0f, UnitEntity.ControlMode.Player);
        Spawn(1, 20f, 0f, UnitEntity.ControlMode.AI);
        Mech e = Spawn(5, 0f, 100f, UnitEntity.ControlMode.AI);
        e.variant.sensors.hits = 1f;
        Tap("Next Enemy");
        Run(0.1f);
        Assert.Same(e.unit, p.target);
        Assert.True(p.targetClaimed);
        e.variant.sensors.hits = 0f;
        Run(0.1f);
        Assert.Same(p.unit, e.target);
        Assert.False(p.targetClaimed);
    }

    [Fact]
    public void OpPointsCycleAndPickTheNearest()
    {
        Boot();
        Mech m = Player();
        OpPointNode[] o = new OpPointNode[3];
        float[] z = { 500f, 50f, 900f };
        for (int i = 0; i < 3; i++)
        {
            o[i] = new GameObject("Op point").AddComponent<OpPointNode>();
            o[i].transform.position = new Vector3(0f, 0f, z[i]);
        }
        string[] keys = { "Next OpPoint", "Next OpPoint", "Previous OpPoint", "Previous OpPoint", "Nearest OpPoint" };
        int[] want = { 0, 1, 0, 2, 1 };
        for (int i = 0; i < keys.Length; i++)
        {
            Tap(keys[i]);
            Assert.Same(o[want[i]], m.selOpPoint);
        }
    }

    [Fact]
    public void ZoomZoomLockAndExternalCameraCycle()
    {
        Boot();
        Mech m = Player();
        Act("Zoom").Press();
        Run(0.1f);
        Assert.True(m.reticleZoomed);
        Act("Zoom").Release();
        EngineLoop.Frame();
        Assert.False(m.reticleZoomed);
        Tap("Zoom lock");
        Run(0.1f);
        Assert.True(m.retZoom.lockedMode && m.reticleZoomed);
        Act("Zoom").Press();
        Run(0.1f);
        Act("Zoom").Release();
        EngineLoop.Frame();
        Assert.False(m.retZoom.lockedMode || m.reticleZoomed);

        Mech.CameraMode[] want = { Mech.CameraMode.ThirdSide, Mech.CameraMode.ThirdHigh, Mech.CameraMode.First };
        foreach (Mech.CameraMode c in want)
        {
            Tap("External camera");
            Assert.Equal(c, m.cameraMode);
        }
    }

    [Fact]
    public void TorsoLockByTapOrHoldAutoReturnAndCentringTheLegs()
    {
        Boot();
        Mech m = Player();
        Tap("Lock torso");
        EngineLoop.Frame();
        Assert.True(m.torsoTwistLock);
        Tap("Lock torso");
        Assert.False(m.torsoTwistLock);
        Act("Lock torso").Press();
        Run(0.6f);
        Assert.True(m.torsoTwistLock);
        Act("Lock torso").Release();
        EngineLoop.Frame();
        Assert.False(m.torsoTwistLock);

        Tap("Torso autoreturn toggle");
        Assert.True(Main.reader.quickSettings.torsoAutoReturn);
        m.torsoTwist.x = 30f;
        EngineLoop.Frame();
        Assert.InRange(m.torsoTwist.x, 28f, 29.9f);
        Tap("Torso autoreturn toggle");
        m.torsoTwist.x = 30f;
        Tap("Center legs to torso");
        Run(1f);
        Assert.Equal(0f, m.torsoTwist.x);
        Assert.Equal(30f, m.transform.localEulerAngles.y, 1);
    }
}
