using System.IO;
using UnityEngine;
using Xunit;
using static UnityEngine.EngineLoop;

// Issue 15: slips that gave wrong results.
public class SlipTests
{
    // The game data loaded as the start does; the model's head is its cockpit.
    static void Game()
    {
        Scene.Reset();
        string game = Scene.GameFolder();
        string lib = Path.Combine(game, "zbd", "mechlib.zbd");
        File.WriteAllText(lib, File.ReadAllText(lib).Replace("\"head\"", "\"cockpit\""));
        Scene.WriteSettings(game);
        Scene.Start();
    }

    static Mech Spawn(UnitEntity.ControlMode mode)
    {
        Mech m = new GameObject("Mech").AddComponent<Mech>();
        m.variant = new Variant(Mech.Chassis.Madcat, true);
        m.chassis = m.variant.chassis;
        m.iff = IFF.teams[0];
        m.controlMode = mode;
        m.SetUp();
        return m;
    }

    static void Tap(string n) { Main.reader.inputs.actions[n].Press(); Frame(); Main.reader.inputs.actions[n].Release(); }

    static void Run(float s) { for (int i = 0; i < s * 60f; i++) { Frame(); } }

    [Fact]
    public void PoweredDownMechStops()
    {
        Game();
        Mech m = Spawn(UnitEntity.ControlMode.Player);
        Tap("Throttle max");
        Run(1f);
        Tap("Powerup");
        Run(2f);
        float z = m.transform.position.z;
        Run(1f);
        Assert.True(z > 1f && m.transform.position.z == z);
    }

    [Fact]
    public void DestroyedAIMechDoesNotEjectThePlayersCamera()
    {
        Game();
        Spawn(UnitEntity.ControlMode.AI).state = Mech.State.Destroyed;
        Assert.Null(Camera.main.transform.Find("Missile trail"));
    }

    [Fact]
    public void StoredArmourOverItsCapCopiesWithTheLocationAtZero()
    {
        Game();
        VariantMini stored = (VariantMini)new Variant(Mech.Chassis.Madcat, true);
        stored.armorHead = new FloatPair(100f, 0f);
        Assert.Equal(0f, ((VariantMini)(Variant)stored).armorHead.total);
    }
}
