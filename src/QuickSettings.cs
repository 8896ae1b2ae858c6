using System;

// unMech3Settings.json. Main.SaveSettings fills the game folder, map and chassis when the file is
// first written; the rest start as below.
[Serializable]
public class QuickSettings
{
    public string mech3GameLocation;
    public string map;
    public Mech.Chassis chassis;
    public string playerName = "Comstar";
    public int team;
    public string pmLocation = "";
    public bool usePMData;
    public float soundVolume = 1f;
    public float masterVolume = 1f;
    public float appliedTorsoTwist = 10f;
    public float torsoTwistMouseSens = 0.5f;
    // Below 0 inverts the Y axis.
    public float axisYsens = 1f;
    public bool bettyWeapons = true;
    public bool torsoAutoReturn;
}
