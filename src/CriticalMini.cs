using System;

/// <summary>
/// Serializable snapshot of a Critical, stored in VariantMini.
/// </summary>
[Serializable]
public class CriticalMini
{
    public int id;
    public Critical.MechPart mechPart;
    public int engineRate;
    public float hits;
    public bool blownOff;
    public Critical.Group group;
    public bool engineStoredHeatsink;
    public bool foulEngineHeatSink;
    public bool extraEngineHeatsink;
}
