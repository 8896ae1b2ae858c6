/// <summary>
/// A vault entry: what an item is, where it goes and what it weighs.
/// </summary>
public class CriticalBlueprint
{
    public enum Tech
    {
        Clan,
        Sphere
    }

    public enum SpecificType
    {
        Weapon,
        Ammo,
        Engine,
        Gyro,
        Cockpit,
        LifeSupport,
        Sensor,
        Actuator,
        ModularInternal,
        ModularArmor,
        HeatSink,
        JumpJet,
        CoolantPod,
        CASE,
        MASC,
        C3Master,
        C3Slave,
        TargetingComputer,
        ECM,
        BAP
    }

    public int id;
    public string name;
    public SpecificType specificType;
    // Slots taken in the section it is placed in.
    public int critsAny;
    public float weight;
    // Where an AutoFixed placement puts it.
    public Critical.MechPart location;
    public float coolingValue;
    public int engineHeatsinkCount;
    // Blueprint of the heat sinks an engine comes with.
    public int heatsinkID;
    public float armorTonMultiplier;
    public string bettySound;
    // Texture of the weapon's effect, looked up in the loaded world's textures.
    public string graphicName;
    public ZTexture graphic;
}
