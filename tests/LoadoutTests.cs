using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using Chassis = Mech.Chassis;
using Loc = Critical.ArmorPointLocation;
using Part = Critical.MechPart;

public class LoadoutTests
{
    static readonly Part[] Parts = { Part.Head, Part.TorsoC, Part.TorsoL, Part.TorsoR, Part.ArmL, Part.ArmR, Part.LegL, Part.LegR };
    static readonly Loc[] Locs = { Loc.Head, Loc.TorsoC, Loc.TorsoL, Loc.TorsoR, Loc.ArmL, Loc.ArmR, Loc.LegL, Loc.LegR, Loc.TorsoC_B, Loc.None };

    // Main keeps the selection in statics: forgetting them makes it read usermechs.json again.
    static void ForgetSelection() =>
        Array.ForEach(new[] { "_variantSelection", "_lastMechlabVariant" }, f => typeof(Main).GetField(f, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null));

    // The game data as the start loads it: the vault, the engine table and the dfn blocks.
    static Main Load()
    {
        Scene.Reset();
        Scene.WriteSettings(Scene.GameFolder());
        return Scene.Start();
    }

    static IEnumerable<Critical> In(Variant v, Part p) => v.criticals.Where(c => (c.mechPart & p) != 0);

    [Fact]
    public void NewVariantGetsVitalsInternalsArmourAndWeights()
    {
        Load();
        Variant v = new Variant(Chassis.Madcat, true);
        int[] vitals = { 507, 513, 517, 518, 519, 522, 523, 524, 525, 526, 527, 530, 531, 532, 533, 534, 535, 536, 537, 602, 611 };
        Assert.Equal(vitals, v.criticals.Select(c => c.blueprint.id).Where(id => id != 301).OrderBy(id => id));
        // The engine's ten heat sinks fit inside a 250 engine.
        Assert.Equal(10, v.criticals.Count(c => c.blueprint.id == 301 && c.engineStoredHeatsink));
        // Tabletop structure of a 75 ton mech.
        Assert.Equal(new[] { 3, 23, 16, 16, 12, 12, 16, 16 }, Parts.Select(v.GetInternals_Total));
        // 8 tons are 128 points, dealt one a round to the front locations; the head caps at 9.
        Assert.Equal(new[] { 9f, 17, 17, 17, 17, 17, 17, 17, 0, 0 }, Locs.Select(v.GetArmor_Total));
        // Engine 12.5 + gyro 3 + cockpit 3 + structure 7.5 + armour 8; rating 250 allows 3 jump
        // jets; free slots: head 1, centre torso 2, side torsos 12, arms 9, legs 2.
        Assert.Equal((75, 34f, 3, 49), (v.tonnage, v.usedWeight, v.maxAllowedJumpJets, v.freeCriticalSpace));
        Critical.Add(v, Main.vault.GetFromID(302), Part.LegL, false);
        Assert.Equal((1, 35f, 48), (v.jumpjetCount, v.usedWeight, v.freeCriticalSpace));
    }

    [Fact]
    public void ArmourTonsMovePointsThroughThePoolAndCapsHold()
    {
        Load();
        Variant v = new Variant(Chassis.Madcat, true);
        v.armorTons = 10f;
        Assert.Equal(32f, v.GetArmor_Total(Loc.None));
        // 48 points back: the pool's 32 first, then one a round from every location.
        v.armorTons = 7f;
        Assert.Equal(new[] { 7f, 15, 15, 15, 15, 15, 15, 15, 0, 0 }, Locs.Select(v.GetArmor_Total));
        // The harmless mistakes: negative tons and armour over a cap are ignored.
        v.armorTons = -1f;
        v.SetArmor_Total(Loc.Head, 10f);
        Assert.Equal((7f, 7f), (v.armorTons, v.GetArmor_Total(Loc.Head)));
        // More tons than the caps take: every location full, the rest stays in the pool.
        v.armorTons = 20f;
        v.AutoDistributeArmorPoints();
        Assert.Equal(new[] { 9f, 46, 32, 32, 24, 24, 32, 32, 0, 320 - 231 }, Locs.Select(v.GetArmor_Total));
        // A new armour type takes slots and sends all points back to the pool.
        Critical.ArmorInternalCriticalInstall(Main.vault.GetFromID(603), v);
        Assert.Equal((358, 358f, 0f, 49 - 14), (v.armorPoints, v.GetArmor_Total(Loc.None), v.GetArmor_Total(Loc.Head), v.freeCriticalSpace));
    }

    [Fact]
    public void DamageSpendsArmourSpillsIntoInternalsFlowsOnAndStrips()
    {
        Load();
        Variant v = new Variant(Chassis.Madcat, true);
        v.AddArmor_Damage(Loc.ArmR, 20f, true, null, false);
        Assert.Equal((17f, 3), (v.GetDamage_Total(Loc.ArmR), v.GetInternals_Damage(Part.ArmR)));
        // CASE in the right torso stops front damage; rear damage still reaches the front.
        Critical.Add(v, Main.vault.GetFromID(304), Part.TorsoR, false);
        v.AddArmor_Damage(Loc.TorsoR_B, 5f, false, null, false);
        v.AddArmor_Damage(Loc.TorsoR, 20f, false, null, false);
        Assert.Equal((17f, 0f), (v.GetDamage_Total(Loc.TorsoR), v.GetDamage_Total(Loc.TorsoC)));
        // Without CASE it flows on to the centre torso, then to its neighbours, the head too.
        v.AddArmor_Damage(Loc.TorsoL, 27f, false, null, false);
        Assert.Equal(10f, v.GetDamage_Total(Loc.TorsoC));
        v.AddArmor_Damage(Loc.TorsoC, 17f, false, null, false);
        Assert.Equal((2f, 2f, 2f), (v.GetDamage_Total(Loc.Head), v.GetDamage_Total(Loc.LegL), v.GetDamage_Total(Loc.LegR)));
        // Used-up internals strip the section; a side torso takes its arm with it.
        v.AddArmor_Damage(Loc.ArmR, 9f, true, null, false);
        Assert.All(In(v, Part.ArmR), c => Assert.True(c.blownOff && c.hits >= Critical.criticalHitMultiplier));
        Assert.True(In(v, Part.ArmL).All(c => c.functional));
        v.AddArmor_Damage(Loc.TorsoL, 16f, true, null, false);
        Assert.All(In(v, Part.TorsoL | Part.ArmL), c => Assert.True(c.blownOff));
        // A hit picks a working item, never the CASE.
        Critical laser = Critical.Add(v, Main.vault.GetFromID(101), Part.TorsoR, false);
        v.CriticalHit_Random(Loc.TorsoR, 1f);
        Assert.False(laser.functional);
        // Critical hits are rolled once the armour is breached.
        UnityEngine.Random.InitState(5);
        v.AddArmor_Damage(Loc.LegR, 15f, true, null, false);
        for (int i = 0; i < 15; i++)
        {
            v.AddArmor_Damage(Loc.LegR, 1f);
        }
        Assert.True(v.GetInternals_Damage(Part.LegR) == 15 && v.WorkingLegActuators(Part.LegR) < 4);
        Assert.Equal((4, 0), (v.WorkingLegActuators(Part.LegL), v.WorkingLegActuators(Part.ArmL)));
    }

    [Fact]
    public void LimbBlowOffPlaysItsEffectsAndTellsTheServer()
    {
        Main main = Load();
        using TcpListener server = Scene.Join(main);
        Mech mech = Scene.Spawn(Chassis.Madcat, 0, UnitEntity.ControlMode.Player, Vector3.zero);
        Variant v = mech.variant;
        v.PartBlowOff(Part.ArmR);
        v.PartBlowOff(Part.ArmR);
        Assert.True(v.PartBlownOff(Part.ArmR) && !mech.rarm.gameObject.activeSelf);
        Assert.All(mech.unitColliderManager.parts.Where(p => p.mechPart == Part.ArmR), p => Assert.False(p.GetComponent<Collider>().enabled));
        NetBenchPacket sent = Assert.Single(main.network.sentPackets, p => p.type == (int)NetWrapper.DataType.LimbLoss);
        Assert.Equal(((int)Part.ArmR, -2), (sent.intValue, sent.destination));
        // Legs only set their flag.
        v.PartBlowOff(Part.LegL);
        Assert.True(v.legLblownOff);
        Assert.Equal(sent, main.network.sentPackets.Last());
        Assert.Equal(4, v.WorkingLegActuators(Part.LegL));
        // Another machine's copy neither strips nor rolls: its owner does.
        Mech remote = Scene.Spawn(Chassis.Madcat, 0, UnitEntity.ControlMode.RemoteAI, Vector3.zero);
        remote.variant.AddArmor_Damage(Loc.ArmL, 40f);
        Assert.Equal(12, remote.variant.GetInternals_Damage(Part.ArmL));
        Assert.True(In(remote.variant, Part.ArmL).All(c => c.functional) && !remote.variant.armLblownOff);
        main.network.ShutDown();
    }

    [Fact]
    public void SnapshotRoundTripsAndRespawnsRepaired()
    {
        Load();
        Variant v = new Variant(Chassis.Orion, true) { name = "Hunter", skin = 1 };
        Critical.Add(v, Main.vault.GetFromID(101), Part.ArmR, false).hits = 1f;
        v.AddArmor_Damage(Loc.TorsoC, 5f, true, null, false);
        // As LoadWorld writes Last<chassis>.json.
        Variant back = JsonUtility.FromJson<VariantMini>(JsonUtility.ToJson((VariantMini)v, true));
        Assert.Equal(("Hunter", 1, Chassis.Orion), (back.name, back.skin, back.chassis));
        Func<Variant, object> items = x => x.criticals.Select(c => (c.blueprint.id, c.mechPart, c.hits, c.engineStoredHeatsink)).ToList();
        Assert.Equal(items(v), items(back));
        Assert.Equal(Locs.Select(l => (v.GetArmor_Total(l), v.GetDamage_Total(l))), Locs.Select(l => (back.GetArmor_Total(l), back.GetDamage_Total(l))));
        Assert.Equal(35f, back.usedWeight);
        // Stored armour over its cap is ignored: the location copies at 0.
        VariantMini over = (VariantMini)v;
        over.armorHead = new FloatPair(100f, 0f);
        Assert.Equal(0f, ((VariantMini)(Variant)over).armorHead.total);
        // As Respawn takes the next variant: a repaired copy, the original keeps its damage.
        VariantMini vm = (VariantMini)v;
        vm.FullRepair();
        Variant fresh = vm;
        Assert.True(fresh.criticals.All(c => c.functional));
        Assert.Equal((0f, 5f), (fresh.GetDamage_Total(Loc.TorsoC), v.GetDamage_Total(Loc.TorsoC)));
    }

    [Fact]
    public void ChassisIdentificationAndDesignations()
    {
        Main main = Load();
        IFF clan = IFF.teams.Values.First(t => t.teamType == IFF.TeamType.Clan);
        IFF sphere = IFF.teams.Values.First(t => t.shortName == "davion");
        IFF comstar = IFF.teams.Values.First(t => t.shortName == "comstar");
        Assert.Equal(new[] { false, true, true, true, true }, new[] { Mech.CanIDMech(sphere, Chassis.Madcat, 3050),
            Mech.CanIDMech(sphere, Chassis.Madcat, 3051), Mech.CanIDMech(comstar, Chassis.Madcat, 3050),
            Mech.CanIDMech(clan, Chassis.Madcat, 2950), Mech.CanIDMech(sphere, Chassis.Orion, 2600) });
        // Offline the year is 3068.
        Assert.Equal(("MAD CAT", "TIMBER WOLF"), (Mech.ChassisDesignation(Chassis.Madcat, sphere), Mech.ChassisDesignation(Chassis.Madcat, clan)));
        using TcpListener server = Scene.Join(main);
        main.netBenchWrapper.year = 3050;
        Assert.Contains(Mech.ChassisDesignation(Chassis.Madcat, sphere), new[] { "MAD", "CAT" });
        Assert.Equal("???", Mech.ChassisDesignation(Chassis.Vulture, sphere));
        main.network.ShutDown();
    }

    [Fact]
    public void SelectionReadsUserMechsCyclesAndClamps()
    {
        Load();
        Variant alpha = new Variant(Chassis.Madcat, true) { name = "Alpha" };
        Scene.Write(MainUI.MechLab.variantsPath, "madcat_Alpha.json", JsonUtility.ToJson((VariantMini)alpha));
        // Entries the mech lab does not hold are dropped.
        Scene.Write(Application.persistentDataPath, "usermechs.json", "{\"variants\":[{\"mech\":\"uller\",\"variant\":\"Alpha\"}," +
            "{\"mech\":\"madcat\",\"variant\":\"Alpha\"},{\"mech\":\"madcat\",\"variant\":\"Beta\"}]}");
        ForgetSelection();
        List<Variant> sel = Main.variantSelection;
        Assert.Equal(new[] { Chassis.Madcat, Chassis.Orion, Chassis.Orion, Chassis.Orion }, sel.Select(s => s.chassis));
        Assert.True(sel[0].name == "Alpha" && sel[0] == Main.lastMechlabVariant);
        Assert.Equal(new[] { sel[1], sel[2], sel[3], sel[0] }, new[] { Main.nextVariant, Main.nextVariant, Main.nextVariant, Main.nextVariant });
        // A variant from outside the selection takes the current slot.
        Variant other = new Variant(Chassis.Orion, true);
        Main.lastMechlabVariant = other;
        Assert.Same(other, sel[0]);
        sel.Add(new Variant(Chassis.Madcat, true));
        sel.Add(new Variant(Chassis.Madcat, true));
        Main.VariantSelectionClamp();
        Assert.True(Main.variantSelection.Count == 4 && Main.variantSelection[0] == other);
        // The clamp saved the selection; a fresh read gives it back.
        List<string> names = Main.variantSelection.Select(s => s.name).ToList();
        ForgetSelection();
        Assert.Equal(names, Main.variantSelection.Select(s => s.name));
    }
}
