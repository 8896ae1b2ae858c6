using System;
using UnityEngine;

/// <summary>
/// One item installed in a variant, made from a vault blueprint.
/// </summary>
public class Critical
{
    // Powers of two: parts are combined with & and sent as numbers over the network.
    [Flags]
    public enum MechPart
    {
        None = 0,
        Head = 1,
        TorsoC = 2,
        TorsoL = 4,
        TorsoR = 8,
        ArmL = 16,
        ArmR = 32,
        LegL = 64,
        LegR = 128,
        // Placement request only: the blueprint's own location is used.
        AutoFixed = 256
    }

    public enum ArmorPointLocation
    {
        None,
        Head,
        TorsoC,
        TorsoC_B,
        TorsoL,
        TorsoL_B,
        TorsoR,
        TorsoR_B,
        ArmL,
        ArmR,
        LegL,
        LegR
    }

    [Flags]
    public enum Group
    {
        None = 0,
        One = 1,
        Two = 2,
        Three = 4,
        Four = 8,
        Five = 16
    }

    // Hits at which an item stops working.
    public static float criticalHitMultiplier = 1f;

    public CriticalBlueprint blueprint;
    public Variant ownerVariant;
    public MechPart mechPart;
    public float hits;
    public bool blownOff;
    public Group group;
    public int customInt1;
    // Heat sinks that came with the engine: inside it, or outside it when it has no room (foul).
    // Both weigh nothing; extra heat sinks put inside the engine weigh but take no slots.
    public bool engineStoredHeatsink;
    public bool foulEngineHeatSink;
    public bool extraEngineHeatsink;

    public bool functional
    {
        get
        {
            return !blownOff && hits < criticalHitMultiplier;
        }
    }

    private int _engineRate;
    // Setting an engine's rating refits its own heat sinks: as many as it can hold stay inside,
    // the rest become foul.
    public int engineRate
    {
        get
        {
            return _engineRate;
        }
        set
        {
            _engineRate = value;
            if (ownerVariant != null && ownerVariant.engine == this)
            {
                int room = EngineHeatsinksMax(value, blueprint.engineHeatsinkCount);
                foreach (Critical c in ownerVariant.criticals)
                {
                    if (c.engineStoredHeatsink || c.foulEngineHeatSink)
                    {
                        c.engineStoredHeatsink = room > 0;
                        c.foulEngineHeatSink = room <= 0;
                        room--;
                    }
                }
            }
        }
    }

    public float weight
    {
        get
        {
            int tonnage = ownerVariant != null ? ownerVariant.tonnage : 0;
            switch (blueprint.specificType)
            {
                case CriticalBlueprint.SpecificType.Engine:
                    return Main.engines.EngineWeight(engineRate);
                case CriticalBlueprint.SpecificType.Gyro:
                    return ownerVariant != null && ownerVariant.engine != null ? Main.engines.GyroWeight(ownerVariant.engine.engineRate) : 0f;
                // For these two the blueprint weight is a share of the mech's tonnage.
                case CriticalBlueprint.SpecificType.ModularInternal:
                    return Mathf.Ceil(tonnage * blueprint.weight * 2f) / 2f;
                case CriticalBlueprint.SpecificType.MASC:
                    return Mathf.Ceil(tonnage * blueprint.weight);
                case CriticalBlueprint.SpecificType.JumpJet:
                    return tonnage <= 55 ? 0.5f : tonnage <= 85 ? 1f : 2f;
            }
            return blueprint.weight;
        }
    }

    public ZSound bettySound
    {
        get
        {
            ZSound s = null;
            if (blueprint.bettySound != null && Main.reader.sounds != null)
            {
                Main.reader.sounds.TryGetValue(blueprint.bettySound, out s);
            }
            return s;
        }
    }

    // Modular armour and structure pieces take one slot each; items inside the engine take none.
    public int CriticalsUsedOnPart(MechPart part)
    {
        if ((mechPart & part) == 0 || engineStoredHeatsink || extraEngineHeatsink)
        {
            return 0;
        }
        switch (blueprint.specificType)
        {
            case CriticalBlueprint.SpecificType.ModularArmor:
            case CriticalBlueprint.SpecificType.ModularInternal:
                return Mathf.Min(1, blueprint.critsAny);
        }
        return blueprint.critsAny;
    }

    /// <summary>
    /// Installs a blueprint in a variant and links it where the variant looks for it. With
    /// withIncluded an engine also brings its own heat sinks.
    /// </summary>
    public static Critical Add(Variant variant, CriticalBlueprint blueprint, MechPart mechPart, bool withIncluded)
    {
        Critical c = new Critical();
        c.blueprint = blueprint;
        c.ownerVariant = variant;
        c.mechPart = mechPart == MechPart.AutoFixed ? blueprint.location : mechPart;
        variant.criticals.Add(c);
        switch (blueprint.specificType)
        {
            case CriticalBlueprint.SpecificType.Engine:
                variant.engine = c;
                if (withIncluded)
                {
                    for (int i = 0; i < blueprint.engineHeatsinkCount; i++)
                    {
                        Add(variant, Main.vault.GetFromID(blueprint.heatsinkID), c.mechPart, false).engineStoredHeatsink = true;
                    }
                }
                break;
            case CriticalBlueprint.SpecificType.Gyro:
                variant.gyro = c;
                break;
            case CriticalBlueprint.SpecificType.MASC:
                variant.masc = c;
                break;
            case CriticalBlueprint.SpecificType.TargetingComputer:
                variant.targetingComputer = c;
                break;
            case CriticalBlueprint.SpecificType.Weapon:
                c.group = Group.One;
                variant.weapons.Add(variant.weapons.Count, new Weapon(c));
                break;
        }
        variant.AddActuatorToLists(c);
        variant.CheckModifiedML();
        return c;
    }

    /// <summary>
    /// Replaces the variant's armour or internal structure type. A type that takes slots is
    /// installed as that many one-slot pieces, each in the first section with room.
    /// </summary>
    public static void ArmorInternalCriticalInstall(CriticalBlueprint blueprint, Variant variant)
    {
        variant.criticals.RemoveAll(c =>
        {
            if (c.blueprint.specificType != blueprint.specificType)
            {
                return false;
            }
            c.ownerVariant = null;
            return true;
        });
        MechPart[] order = { MechPart.TorsoL, MechPart.TorsoR, MechPart.ArmL, MechPart.ArmR, MechPart.LegL, MechPart.LegR, MechPart.TorsoC, MechPart.Head };
        for (int i = 0; i < Mathf.Max(1, blueprint.critsAny); i++)
        {
            MechPart part = blueprint.location;
            if (blueprint.critsAny > 0)
            {
                part = Array.Find(order, p => AvailableCriticalSpaceOnPart(variant, p) > 0);
            }
            Add(variant, blueprint, part, false);
        }
        if (blueprint.specificType == CriticalBlueprint.SpecificType.ModularArmor)
        {
            // Points per ton changed: all points go back to the unassigned pool.
            variant.ResetArmorPoints();
        }
    }

    // Tabletop slot counts.
    public static int DefaultCriticalSpace(MechPart part, Variant variant = null)
    {
        switch (part)
        {
            case MechPart.Head:
            case MechPart.LegL:
            case MechPart.LegR:
                return 6;
            case MechPart.TorsoC:
            case MechPart.TorsoL:
            case MechPart.TorsoR:
            case MechPart.ArmL:
            case MechPart.ArmR:
                return 12;
        }
        return 0;
    }

    public static int AvailableCriticalSpaceOnPart(Variant variant, MechPart part)
    {
        int free = DefaultCriticalSpace(part, variant);
        foreach (Critical c in variant.criticals)
        {
            free -= c.CriticalsUsedOnPart(part);
        }
        return free;
    }

    // Tabletop: an engine holds one heat sink per 25 rating, so small engines cannot hold all of
    // their own heat sinks.
    public static int EngineHeatsinksMax(int engineRate, int engineHeatsinkCount)
    {
        return engineRate / 25;
    }

    public static explicit operator CriticalMini(Critical c)
    {
        CriticalMini m = new CriticalMini();
        m.id = c.blueprint.id;
        m.mechPart = c.mechPart;
        m.engineRate = c.engineRate;
        m.hits = c.hits;
        m.blownOff = c.blownOff;
        m.group = c.group;
        m.engineStoredHeatsink = c.engineStoredHeatsink;
        m.foulEngineHeatSink = c.foulEngineHeatSink;
        m.extraEngineHeatsink = c.extraEngineHeatsink;
        return m;
    }
}
