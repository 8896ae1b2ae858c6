using System.IO;
using UnityEngine;
using Xunit;

// The mech plays its chassis' motions from motion.zbd on its model.
public class MotionTests
{
    // A hip frame: pitched by degrees about X (rotation as w,x,y,z), raised to y.
    static string Hip(float degrees, float y) =>
        "{\"rotation\":[" + System.MathF.Cos(degrees * Mathf.Deg2Rad / 2f) + "," + System.MathF.Sin(degrees * Mathf.Deg2Rad / 2f) + ",0,0],\"translation\":[0," + y + ",0]}";

    static void Pose(Transform hip, float degrees, float y)
    {
        Assert.Equal(degrees, hip.localEulerAngles.x, 1);
        Assert.Equal(y, hip.localPosition.y, 3);
    }

    [Fact]
    public void WalkingAndFallingPlayTheMotionsOfTheChassis()
    {
        Scene.Reset();
        string game = Scene.GameFolder();
        Scene.Write(Path.Combine(game, "zbd"), "motion.zbd", "{\"madcat_walk\":{\"parts\":[{\"name\":\"torso\",\"frames\":[]},{\"name\":\"hip\",\"frames\":[" + Hip(0, 1) + "," + Hip(30, 2) + "," + Hip(60, 3) + "," + Hip(0, 4) + "]}]}," +
            "\"madcat_fallenforward\":{\"parts\":[{\"name\":\"wing\",\"frames\":[" + Hip(10, 9) + "]},{\"name\":\"hip\",\"frames\":[" + Hip(0, 1) + "," + Hip(80, 0.5f) + "]}]}}");
        Scene.WriteSettings(game);
        Main main = Scene.Start();
        Mech mech = Scene.Spawn(Mech.Chassis.Madcat, 0, UnitEntity.ControlMode.Player, Vector3.zero);
        EngineLoop.Frame();
        Transform hip = Main.FindByName(mech.transform, "hip");

        // At 15 units a second the walk motion runs a second per 16 units: its 4 frames, a quarter
        // second apart, come 16 engine frames apart, and it loops after the last.
        main.inputs.actions["Up down"].SetValue(1f);
        mech.mNode.speedForward = mech.mNode.topForwardSpeed;
        EngineLoop.Run(17);
        Pose(hip, 30f, 2f);
        EngineLoop.Run(16);
        Pose(hip, 60f, 3f);
        EngineLoop.Run(32);
        Pose(hip, 30f, 2f);

        // Without legs it falls forward: the fall motion plays its hip frames and holds the last,
        // though the model has no wing.
        mech.variant.legLblownOff = mech.variant.legRblownOff = true;
        EngineLoop.Run(60);
        Assert.Equal(CustomAnimator.State.FallenForward, mech.myAnimator.state);
        Pose(hip, 80f, 0.5f);
    }
}
