using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartWritesDefaultsAndShowsTheFolderErrorUntilClosed()
    {
        string settings = Scene.Reset();
        Main main = Scene.Start();
        Assert.True(File.Exists(Path.Combine(settings, "unMech3Settings.json")));
        Assert.Contains("ZBD folder not found!", EngineLoop.guiTexts);
        EngineLoop.Click("Close");
        Assert.True(EngineLoop.Run(10) <= 2);
    }

    [Fact]
    public void StartLoadsTheGameData()
    {
        Scene.Reset();
        string game = Scene.GameFolder();
        // A loose 16-bit mono .wav beside the archives: samples 0, 16384, -16384.
        byte[] wav = { (byte)'R', (byte)'I', (byte)'F', (byte)'F', 42, 0, 0, 0, (byte)'W', (byte)'A', (byte)'V', (byte)'E',
            (byte)'f', (byte)'m', (byte)'t', (byte)' ', 16, 0, 0, 0, 1, 0, 1, 0, 0x22, 0x56, 0, 0, 0x44, 0xAC, 0, 0, 2, 0, 16, 0,
            (byte)'d', (byte)'a', (byte)'t', (byte)'a', 6, 0, 0, 0, 0, 0, 0, 0x40, 0, 0xC0 };
        File.WriteAllBytes(Path.Combine(game, "zbd", "loose.wav"), wav);
        Scene.WriteSettings(game);
        Main main = Scene.Start();
        Assert.Equal(game, main.mech3GameLocation);
        Assert.NotNull(main.mechlib);
        Assert.NotNull(main.motions);
        Assert.NotNull(main.mechTexturesMW);
        Assert.Equal(16, IFF.teams.Count);
        Assert.Equal(4, main.sounds["betty_gyro_ok"].clip.samples);
        Assert.Equal(3, main.sounds["loose"].clip.samples);
        Assert.Equal(22050, main.sounds["loose"].clip.frequency);
    }
}
