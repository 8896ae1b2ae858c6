/*
 * A flat, JsonUtility-friendly form of a mech variant, with one FloatPair field per armour
 * location and the criticals as an array. The armor property gathers the twelve fields into a
 * fresh dictionary on every read, sharing the FloatPair objects, so FullRepair's edits through it
 * reach the fields. The implicit conversion to Variant rebuilds a live variant in order: the
 * chassis, then the criticals looked up by id in Main.vault, then armour tons and the armour for
 * each location.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Serializable snapshot of a Variant (Last&lt;Chassis&gt;.json, stored variants, respawns).
/// </summary>
[Serializable]
public class VariantMini
{
    public string name;
    public string description;
    public int skin;
    public CriticalMini[] criticals;
    public Mech.Chassis chassis;
    public float armorTons;
    public FloatPair armorNone;
    public FloatPair armorHead;
    public FloatPair armorTorsoC;
    public FloatPair armorTorsoC_B;
    public FloatPair armorTorsoL;
    public FloatPair armorTorsoL_B;
    public FloatPair armorTorsoR;
    public FloatPair armorTorsoR_B;
    public FloatPair armorArmL;
    public FloatPair armorLegL;
    public FloatPair armorArmR;
    public FloatPair armorLegR;

    private Dictionary<Critical.ArmorPointLocation, FloatPair> armor
    {
        get
        {
            return new Dictionary<Critical.ArmorPointLocation, FloatPair>
            {
                { Critical.ArmorPointLocation.None, armorNone },
                { Critical.ArmorPointLocation.Head, armorHead },
                { Critical.ArmorPointLocation.TorsoC, armorTorsoC },
                { Critical.ArmorPointLocation.TorsoC_B, armorTorsoC_B },
                { Critical.ArmorPointLocation.TorsoL, armorTorsoL },
                { Critical.ArmorPointLocation.TorsoL_B, armorTorsoL_B },
                { Critical.ArmorPointLocation.TorsoR, armorTorsoR },
                { Critical.ArmorPointLocation.TorsoR_B, armorTorsoR_B },
                { Critical.ArmorPointLocation.ArmL, armorArmL },
                { Critical.ArmorPointLocation.ArmR, armorArmR },
                { Critical.ArmorPointLocation.LegL, armorLegL },
                { Critical.ArmorPointLocation.LegR, armorLegR }
            };
        }
    }

    public void FullRepair()
    {
        foreach (FloatPair fp in armor.Values)
        {
            fp.damage = 0f;
        }
        foreach (CriticalMini c in criticals)
        {
            // Criticals stay where they are; only their hits and blown-off state are reset.
            c.hits = 0f;
            c.blownOff = false;
        }
    }

    // Internals are not stored: the Variant constructor sets them from the tonnage table, and the
    // armour, capped by them, goes on after the criticals.
    public static implicit operator Variant(VariantMini vm)
    {
        Variant v = new Variant(vm.chassis, false);
        v.name = vm.name;
        v.description = vm.description;
        v.skin = vm.skin;
        foreach (CriticalMini m in vm.criticals)
        {
            // Each critical goes back on the part it was saved on, built from the vault blueprint
            // with its id. The saved runtime fields are then copied over the new critical.
            Critical c = Critical.Add(v, Main.vault.GetFromID(m.id), m.mechPart, false);
            c.engineRate = m.engineRate;
            c.hits = m.hits;
            c.blownOff = m.blownOff;
            c.group = m.group;
            c.engineStoredHeatsink = m.engineStoredHeatsink;
            c.foulEngineHeatSink = m.foulEngineHeatSink;
            c.extraEngineHeatsink = m.extraEngineHeatsink;
        }
        v.armorTons = vm.armorTons;
        foreach (KeyValuePair<Critical.ArmorPointLocation, FloatPair> kvp in vm.armor)
        {
            // TryAdd gives each location an entry before the setters run; an entry that already
            // exists is left for them.
            v.armor.TryAdd(kvp.Key, new FloatPair(0f, 0f));
            v.SetArmor_Total(kvp.Key, kvp.Value.total);
            // Damage is set after the total for the same location.
            v.SetArmor_Damage(kvp.Key, kvp.Value.damage);
        }
        return v;
    }
}
