using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// usermechs.json: the player's selection, as names of variants stored by the mech lab.
/// </summary>
[Serializable]
public class UserMechList
{
    public List<UserMechListEntry> variants = new List<UserMechListEntry>();

    public UserMechList()
    {
    }

    // Each selected variant is stored too (unnamed ones get a name), so the list can be read back.
    public UserMechList(List<Variant> selection)
    {
        Directory.CreateDirectory(MainUI.MechLab.variantsPath);
        foreach (Variant v in selection)
        {
            if (string.IsNullOrEmpty(v.name))
            {
                v.name = v.chassis + " " + (variants.Count + 1);
            }
            File.WriteAllText(MainUI.MechLab.variantsPath + "/" + ChassisName(v) + "_" + v.name + ".json", JsonUtility.ToJson((VariantMini)v, true));
            UserMechListEntry entry = new UserMechListEntry();
            entry.mech = ChassisName(v);
            entry.variant = v.name;
            variants.Add(entry);
        }
    }

    private static string ChassisName(Variant v)
    {
        return v.chassis.ToString().ToLowerInvariant();
    }
}
