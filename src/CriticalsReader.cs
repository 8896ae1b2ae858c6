/*
 * Parses a JSON array of critical blueprints into a list, then copies them into a vault keyed by
 * id. Load appends, so loading twice keeps both sets, and AddToVault can follow any number of
 * loads.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Reads the blueprint table: a JSON array of objects keyed as CriticalBlueprint's fields,
/// enums by name.
/// </summary>
public class CriticalsReader
{
    private List<CriticalBlueprint> _blueprints;
    public List<CriticalBlueprint> blueprints
    {
        get
        {
            if (_blueprints == null)
            {
                _blueprints = new List<CriticalBlueprint>();
            }
            return _blueprints;
        }
    }

    public void Load(TextAsset asset)
    {
        foreach (JSONNode n in JSON.Parse(asset.text).Children)
        {
            CriticalBlueprint bp = new CriticalBlueprint();
            bp.id = n["id"].AsInt;
            bp.name = n["name"];
            // Enum.Parse throws on a name not in SpecificType, leaving the blueprints read before
            // it in the list.
            bp.specificType = Enum.Parse<CriticalBlueprint.SpecificType>(n["specificType"].Value);
            bp.critsAny = n["critsAny"].AsInt;
            bp.weight = n["weight"].AsFloat;
            // In SimpleJSON a missing key compares equal to null, so location keeps its default
            // unless the entry names one.
            if (n["location"] != null)
            {
                bp.location = Enum.Parse<Critical.MechPart>(n["location"].Value);
            }
            bp.coolingValue = n["coolingValue"].AsFloat;
            bp.engineHeatsinkCount = n["engineHeatsinkCount"].AsInt;
            bp.heatsinkID = n["heatsinkID"].AsInt;
            bp.armorTonMultiplier = n["armorTonMultiplier"].AsFloat;
            bp.bettySound = n["bettySound"];
            bp.graphicName = n["graphicName"];
            blueprints.Add(bp);
        }
    }

    public void AddToVault(Vault vault)
    {
        foreach (CriticalBlueprint bp in blueprints)
        {
            // A later blueprint with the same id overwrites the earlier one.
            vault.blueprints[bp.id] = bp;
        }
    }
}
