/*
 * Drives Mech.Update through the player's input actions. Boot starts a fresh game with two short
 * callout sounds and a 5000-wide ground whose top is at y = 0; each test then spawns mechs,
 * presses actions from Main.reader.inputs and advances frames. Tap holds an action for exactly one
 * frame and releases it without a further frame, while Set leaves its value in place. Run counts
 * seconds at 60 frames each and can call an action before every frame, which lets a test pin a
 * value such as heat against the mech's own update. Listen and AimAt read the betty's audio source
 * and place the cursor, so callouts and targeting can be checked.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static UnityEngine.EngineLoop;

// The mech each frame: Mech.Update on mechs set up as Main.LoadWorld does, driven by the player's actions.
public class MechUpdateTests
{
    // The game data loaded as Start does, the betty callouts as 0.1 s sounds, and flat ground at y=0.
    static void Boot(bool networked = false)
    {
        Scene.Reset();
        string game = Scene.GameFolder();
        // Snd gives each clip one channel at 50 Hz with five samples, so it plays for 0.1 s and
        // Listen can tell consecutive callouts apart.
        Scene.Write(Path.Combine(game, "zbd"), "soundsH.zbd", "[" + Snd("betty_medium_laser") + "," + Snd("betty_ppc") + "]");
        Scene.WriteSettings(game);
        // network.running stays false unless a test asks for it, so packets go out only in the
        // networked tests.
        Scene.Start().network.running = networked;
        // A unit cube scaled to 5000 × 1 × 5000 and centred at y = -0.5 puts the ground surface at
        // y = 0.
        GameObject ground = GameObject.CreatePrimitive(PrimitiveType.Cube);
        ground.transform.position = Vector3.down * 0.5f;
        ground.transform.localScale = new Vector3(5000f, 1f, 5000f);
    }

    static string Snd(string n) => "{\"name\":\"" + n + ".wav\",\"channels\":1,\"frequency\":50,\"samples\":[0,0,0,0,0]}";

    /// <summary>
    /// Spawns on team 0 in Player mode at (x, 0, 0); the ids are handed to Scene.Spawn unchanged.
    /// </summary>
    static Mech Player(float x, params int[] ids) => Scene.Spawn(Mech.Chassis.Madcat, 0, UnitEntity.ControlMode.Player, new Vector3(x, 0f, 0f), ids);
    static Mech AI(int team, float x, float z) => Scene.Spawn(Mech.Chassis.Madcat, team, UnitEntity.ControlMode.AI, new Vector3(x, 0f, z));
    static InputAction Act(string n) => Main.reader.inputs.actions[n];
    /// <summary>
    /// The release comes after the frame, so Update sees the action pressed for one frame only.
    /// </summary>
    static void Tap(string n) { Act(n).Press(); Frame(); Act(n).Release(); }
    static void Set(string n, object v) { Act(n).SetValue(v); Frame(); }
    /// <summary>
    /// Taps each key in turn and checks read() after each one, so a sequence of presses is traced
    /// step by step.
    /// </summary>
    static void Steps<T>(System.Func<T> read, params (string key, T want)[] steps)
    {
        foreach (var (key, want) in steps) { Tap(key); Assert.Equal(want, read()); }
    }

    // s seconds of frames, each after calling each.
    static void Run(float s, System.Action each = null)
    {
        // The frame count is s × 60 rounded: 2.9 s gives 174 frames and 0.2 s gives 12. each runs
        // before its frame, so a pinned value is in place when Update reads it.
        for (int i = 0; i < Mathf.RoundToInt(s * 60f); i++) { each?.Invoke(); Frame(); }
    }

    /// <summary>
    /// Counts the matches, so a callout said twice can be told from one said once.
    /// </summary>
    static int Said(string text) => HDock.entries.FindAll(e => e.Value == text).Count;

    // The betty callouts heard over s seconds, in order.
    static List<string> Listen(Mech m, float s)
    {
        List<string> heard = new List<string>();
        string last = null;
        Run(s, () =>
        {
            // The betty's audio source is a private field read through Scene.Field. A clip is
            // recorded when it starts or changes, so one callout that plays over several frames is
            // listed once.
            AudioSource v = Scene.Field<AudioSource>(m.betty, "source");
            string now = v.isPlaying ? v.clip.name : null;
            if (now != null && now != last) { heard.Add(now); }
            last = now;
        });
        return heard;
    }

    // Puts the mouse (and so the reticle) over a world point.
    static void AimAt(Vector3 p)
    {
        Camera cam = Camera.main;
        // Maps the point into camera space, then takes the half-height of the view at that depth
        // from the vertical field of view, and the half-width from the aspect ratio. l.x / hw and
        // l.y / hh run from -1 to 1 across the view and are stretched to pixels, so a point dead
        // ahead gives the screen centre. The point must lie in front of the camera, with l.z above
        // zero.
        Vector3 l = cam.transform.InverseTransformPoint(p);
        float hh = l.z * (float)System.Math.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad), hw = hh * Screen.width / Screen.height;
        Mouse.current.WarpCursorPosition(new Vector2((l.x / hw + 1f) * Screen.width / 2f, (l.y / hh + 1f) * Screen.height / 2f));
    }

    [Fact]
    public void EngineOrLifeSupportLostOrOverheatDestroysTheMech()
    {
        Boot();
        // a loses its engine and b its life support. After the override tap, m is pinned at heat
        // 1000 and lasts 174 frames but not 186.
        Mech a = Player(100f), b = Player(150f), m = Player(0f);
        a.variant.engine.hits = 1f;
        b.variant.lifeSupport.hits = 1f;
        Tap("Heat override");
        Run(2.9f, () => m.heat = 1000f);
        Assert.Equal(Mech.State.Normal, m.state);
        Run(0.2f, () => m.heat = 1000f);
        Assert.True(m.state == Mech.State.Destroyed && m.power);
        Assert.True(a.state == Mech.State.Destroyed && b.state == Mech.State.Destroyed);

        // n, spawned after the override tap, shuts down instead. At heat 280 the shutdown is
        // flagged by 2.9 s with power still on, and takes effect by 3.1 s. Held at 1000 while shut
        // down, n survives 5.9 s and is destroyed by 6.1 s.
        Mech n = Player(50f);
        Run(2.9f, () => n.heat = 280f);
        Assert.True(n.forcedShutdown && n.power);
        Run(0.2f, () => n.heat = 280f);
        Assert.False(n.power);
        Run(5.9f, () => n.heat = 1000f);
        Assert.Equal(Mech.State.Normal, n.state);
        Run(0.2f, () => n.heat = 1000f);
        Assert.Equal(Mech.State.Destroyed, n.state);
    }

    [Fact]
    public void FlushCoolantTakesSinksTimesMultiplierOncePerPod()
    {
        Boot(true);
        Mech m = Player(0f);
        Frame();
        m.heat = 200f;
        // Without a pod the flush only gives the callout; heat may drop by less than 1 in that
        // frame.
        Tap("Flush coolant");
        Assert.Equal(1, Said("Coolant pod missing or depleted."));
        Assert.True(m.heat > 199f);

        // With vault item 303 fitted in the left torso, one flush lowers heat by 10 ×
        // heatMultiplier (up to 1 more from ordinary cooling) and sends one packet. A second flush
        // finds the pod used up.
        Critical.Add(m.variant, Main.vault.GetFromID(303), Critical.MechPart.TorsoL, false);
        m.heat = 200f;
        Tap("Flush coolant");
        Assert.InRange(m.heat, 199f - 10 * Main.heatMultiplier, 200f - 10 * Main.heatMultiplier);
        Assert.Single(Scene.Sent(NetWrapper.DataType.FlushCoolant));
        Tap("Flush coolant");
        Assert.Equal(2, Said("Coolant pod missing or depleted."));
    }

    [Fact]
    public void PowerAndMascToggleWithTheirPackets()
    {
        Boot(true);
        Mech m = Player(0f, 305);
        // With power toggled off, the MASC toggle does nothing. Once power is back, MASC engages
        // and the top forward speed reads 18. Only the real switch on and off send packets, one
        // each.
        Tap("Powerup");
        Tap("MASC toggle");
        Assert.False(m.power || m.mascEngaged);
        Tap("Powerup");
        Tap("MASC toggle");
        Frame();
        Assert.True(m.power && m.mascEngaged);
        Assert.Equal(18f, m.mNode.topForwardSpeed);
        Tap("MASC toggle");
        Assert.False(m.mascEngaged);
        Assert.Single(Scene.Sent(NetWrapper.DataType.MASCon));
        Assert.Single(Scene.Sent(NetWrapper.DataType.MASCoff));
    }

    [Fact]
    public void LegsCountedAndBothLostTopplesTheMech()
    {
        Boot();
        Mech m = Player(0f);
        Frame();
        // Hits on two actuators of the left leg make that leg count as lost, and the mech stays
        // Normal with a top forward speed of 3. Blowing off the right leg then leaves no working
        // leg, and the mech falls within six frames.
        m.variant.actuatorsLL[532].hits = m.variant.actuatorsLL[534].hits = 1f;
        Run(0.1f);
        Assert.True(!m.leftLegOK && m.rightLegOK && m.state == Mech.State.Normal);
        Assert.Equal(3f, m.mNode.topForwardSpeed);
        m.variant.PartBlowOff(Critical.MechPart.LegR);
        Run(0.1f);
        Assert.Equal(Mech.State.Fallen, m.state);
    }

    [Fact]
    public void ThrottleStepsHeldAxisAndTurning()
    {
        Boot();
        Mech m = Player(0f);
        Frame();
        // The numbered throttle keys give speedTarget 1.5 × (n − 1) here: 2 gives 1.5, 5 gives 6,
        // 9 gives 12, and max gives 15. Reverse from 15 goes to -9, and pressing it again returns
        // to 15; after these steps constantThrottle is set.
        Steps(() => m.mNode.speedTarget, ("Throttle 5", 6f), ("Throttle 2", 1.5f), ("Throttle 9", 12f), ("Throttle max", 15f),
            ("Throttle reverse", -9f), ("Throttle reverse", 15f), ("Throttle stop", 0f));
        Assert.True(m.mNode.constantThrottle);

        // Holding the axis overrides the stepped throttle: speedTarget is 15, constantThrottle
        // clears and the mech walks forward. Letting go drops the target to 0.
        Set("Up down", 1f);
        Run(1f);
        Assert.True(m.mNode.speedTarget == 15f && !m.mNode.constantThrottle && m.transform.position.z > 1f);
        Set("Up down", 0f);
        Assert.Equal(0f, m.mNode.speedTarget);

        // Half left stick sets the left need with a stick speed of 0.5. The yaw ends between 300
        // and 359 degrees, which is a left turn read through 360.
        Set("Left right", -0.5f);
        Run(1f);
        Assert.True(m.mNode.leftNeed && !m.mNode.rightNeed && m.mNode.turningSpeedStick == 0.5f);
        Assert.InRange(m.transform.localEulerAngles.y, 300f, 359f);
        Set("Left right", 0f);
        // With power toggled off, Throttle max leaves speedTarget at 0.
        Tap("Powerup");
        Tap("Throttle max");
        Assert.Equal(0f, m.mNode.speedTarget);
    }

    [Fact]
    public void JumpJetsBurnAndRefillAndNoFuelStaysDown()
    {
        Boot();
        // a carries item 302 twice and b carries none. Holding Jump for 30 frames lifts only a and
        // leaves it 1.3 to 1.45 fuel, which refills to 2 within four seconds after landing; b
        // stays at exactly y = 0.
        Mech a = Player(0f, 302, 302), b = Player(50f);
        Frame();
        Act("Jump").Press();
        Run(0.5f);
        Assert.True(a.mNode.airborne && a.transform.position.y > 0.5f);
        Assert.InRange(a.jumpjetFuel, 1.3f, 1.45f);
        Assert.True(!b.mNode.airborne && b.transform.position.y == 0f);
        Act("Jump").Release();
        Run(4f);
        Assert.False(a.mNode.airborne);
        Assert.Equal(2f, a.jumpjetFuel);
    }

    [Fact]
    public void InstabilityKnocksOverAndEjectDestroys()
    {
        Boot();
        Mech m = Player(0f);
        // Instability of 25 topples the mech within six frames and resets to 0; Eject then
        // destroys it within the tap's frame.
        m.instability = 25f;
        Run(0.1f);
        Assert.True(m.state == Mech.State.Fallen && m.instability == 0f);
        Tap("Eject");
        Assert.Equal(Mech.State.Destroyed, m.state);
    }

    [Fact]
    public void GroundSnapAndTorsoEasedBackInsideLimits()
    {
        Boot();
        Mech m = Player(0f);
        // The hips are at 4 and the body 2 below the ground, and one frame snaps y back to 0. A
        // twist of (120, -40) is eased back inside its limits rather than clamped at once: after
        // one frame x lies between 90.1 and 119.9, and y between -39.9 and -20.1.
        m.hipStandPosition = Vector3.up * 4f;
        m.transform.position = Vector3.down * 2f;
        m.torsoTwist = new Vector2(120f, -40f);
        Frame();
        Assert.Equal(0f, m.transform.position.y, 3);
        Assert.InRange(m.torsoTwist.x, 90.1f, 119.9f);
        Assert.InRange(m.torsoTwist.y, -39.9f, -20.1f);
    }

    [Fact]
    public void NextAmmoNeedsASecondBinAndSendsItsPacket()
    {
        Boot(true);
        // Both players get the tap, but only the one with a second 201 bin sends ChangedAmmo, so
        // one packet follows two taps.
        Player(0f, 105, 201);
        Tap("Next ammo");
        Assert.Empty(Scene.Sent(NetWrapper.DataType.ChangedAmmo));
        Player(50f, 105, 201, 201);
        Tap("Next ammo");
        Assert.Single(Scene.Sent(NetWrapper.DataType.ChangedAmmo));
    }

    [Fact]
    public void FireModeAndNextGroupOrWeaponSayEachCalloutOnce()
    {
        Boot(true);
        Mech m = Player(0f, 101, 104, 101);
        // Every critical is put in group Two before the first frame, so Next weapon moves to that
        // group and its two weapon types are called out in order. Four more taps bring the group
        // back to One.
        m.variant.criticals.ForEach(c => c.group = Critical.Group.Two);
        Frame();
        Tap("Next weapon");
        Assert.Equal(Critical.Group.Two, m.weaponGroup);
        Assert.Equal(new[] { "betty_medium_laser", "betty_ppc" }, Listen(m, 1f));
        for (int i = 0; i < 4; i++) { Tap("Next weapon"); }
        Assert.Equal(Critical.Group.One, m.weaponGroup);

        Tap("Fire mode");
        Assert.Equal(UnitEntity.FireMode.Linked, m.fireMode);
        List<string> heard = new List<string>();
        // In linked mode each tap selects one weapon, and the packets read 1, 2, 0. The last tap,
        // back to weapons[0], adds no callout, so three taps give two.
        for (int i = 0; i < 3; i++)
        {
            Tap("Next weapon");
            heard.AddRange(Listen(m, 0.5f));
        }
        Assert.Equal(new[] { "betty_ppc", "betty_medium_laser" }, heard);
        Assert.Same(m.weapons[0], m.currentWeapon);
        Assert.Equal(new[] { 1, 2, 0 }, Scene.Sent(NetWrapper.DataType.WeapSelect));
    }

    [Fact]
    public void TargetUnderReticlePastOwnPartsNextEnemyOffRadar()
    {
        Boot();
        Mech p = Player(0f), e1 = AI(1, 0f, 100f), e2 = AI(1, 30f, 100f);
        AI(0, -30f, 100f);
        Frame();
        Vector3 at = e1.torsoCollider.bounds.center, cam = Camera.main.transform.position;
        // The player's left-arm part is moved 5% of the way from the camera to e1, right in the
        // aim line. e1 is still picked, so own parts do not block the reticle.
        p.unitColliderManager.parts.Find(u => u.mechPart == Critical.MechPart.ArmL).transform.position = Vector3.Lerp(cam, at, 0.05f);
        AimAt(at);
        Tap("Target under reticle");
        Assert.Same(e1.unit, p.target);
        // Next Enemy steps to e2, then e1, and never to the team-0 mech at (-30, 100). The object
        // cast makes T object so both unit values fit one tuple type.
        Steps(() => p.target, ("Next Enemy", (object)e2.unit), ("Next Enemy", e1.unit));
        // Aiming at empty sky above clears the target.
        AimAt(cam + Vector3.up * 100f + Vector3.forward);
        Tap("Target under reticle");
        Assert.Null(p.target);
        Tap("Next Enemy");
        // Moving e1 2000 units away leaves no target after one frame; the test name calls this off
        // radar.
        e1.transform.position = Vector3.forward * 2000f;
        Frame();
        Assert.Null(p.target);
    }

    [Fact]
    public void ZellbrigenClaimsATargetAnotherClanMechEngages()
    {
        Boot();
        // p and ally are on team 1, e on team 5. While e's sensors are hit, targeting e claims it
        // and shows "Target claimed". Once the sensors work again, e turns on p and the claim
        // lapses.
        Mech p = Scene.Spawn(Mech.Chassis.Madcat, 1, UnitEntity.ControlMode.Player, Vector3.zero);
        Mech ally = AI(1, 20f, 0f);
        Mech e = AI(5, 0f, 100f);
        e.variant.sensors.hits = 1f;
        Tap("Next Enemy");
        Run(0.1f);
        Assert.True(p.target == e.unit && p.targetClaimed);
        Assert.Contains("Target claimed", guiTexts);
        e.variant.sensors.hits = 0f;
        Run(0.1f);
        Assert.True(e.target == p.unit && !p.targetClaimed);
        Assert.DoesNotContain("Target claimed", guiTexts);
        // A destroyed target is given up for the nearest live enemy.
        p.state = Mech.State.Destroyed;
        Run(0.1f);
        Assert.Same(ally.unit, e.target);
    }

    [Fact]
    public void OpPointsNextPreviousAndNearest()
    {
        Boot();
        Mech m = Player(0f);
        OpPointNode[] o = new OpPointNode[3];
        for (int i = 0; i < 3; i++)
        {
            o[i] = new GameObject("Op point").AddComponent<OpPointNode>();
            o[i].transform.position = Vector3.forward * new[] { 500f, 50f, 900f }[i];
        }
        // The op points sit at z 500, 50 and 900, made in that order. Next and Previous follow
        // creation order and wrap: o[0], o[1], back to o[0], then o[2]. Nearest picks o[1], 50
        // from the origin.
        Steps(() => m.selOpPoint, ("Next OpPoint", o[0]), ("Next OpPoint", o[1]), ("Previous OpPoint", o[0]), ("Previous OpPoint", o[2]), ("Nearest OpPoint", o[1]));
    }

    [Fact]
    public void ZoomZoomLockAndExternalCameraCycle()
    {
        Boot();
        Mech m = Player(0f);
        // Zoom lasts only while pressed: the reticle is zoomed after the tap but not after the
        // next frame. Zoom lock keeps it zoomed, and Zoom while locked ends both. External camera
        // then cycles ThirdSide, ThirdHigh, First.
        Tap("Zoom");
        Assert.True(m.reticleZoomed);
        Frame();
        Assert.False(m.reticleZoomed);
        Tap("Zoom lock");
        Frame();
        Assert.True(m.retZoom.lockedMode && m.reticleZoomed);
        Tap("Zoom");
        Frame();
        Assert.False(m.retZoom.lockedMode || m.reticleZoomed);
        Steps(() => m.cameraMode, ("External camera", Mech.CameraMode.ThirdSide), ("External camera", Mech.CameraMode.ThirdHigh), ("External camera", Mech.CameraMode.First));
    }

    [Fact]
    public void TorsoLockTapOrHoldAutoReturnAndLegCentring()
    {
        Boot();
        Mech m = Player(0f);
        // A tap toggles the lock; holding the key for 0.6 s locks only until release.
        Tap("Lock torso");
        Frame();
        Assert.True(m.torsoTwistLock);
        Tap("Lock torso");
        Assert.False(m.torsoTwistLock);
        Act("Lock torso").Press();
        Run(0.6f);
        Assert.True(m.torsoTwistLock);
        Act("Lock torso").Release();
        Frame();
        Assert.False(m.torsoTwistLock);

        Tap("Torso autoreturn toggle");
        // With autoreturn on, a twist of 30 eases back by 0.1 to 2 degrees in one frame. With it
        // off, Center legs turns the body under the torso over a second, giving twist 0 and body
        // yaw 30, so the aim stays where it was.
        m.torsoTwist.x = 30f;
        Frame();
        Assert.InRange(m.torsoTwist.x, 28f, 29.9f);
        Tap("Torso autoreturn toggle");
        m.torsoTwist.x = 30f;
        Tap("Center legs to torso");
        Run(1f);
        Assert.Equal(0f, m.torsoTwist.x);
        Assert.Equal(30f, m.transform.localEulerAngles.y, 1);
    }
}
