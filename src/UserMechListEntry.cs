using System;

[Serializable]
public class UserMechListEntry
{
    // Chassis codename, the key of MainUI.MechLab.allVariants.
    public string mech;
    public string variant;
}
