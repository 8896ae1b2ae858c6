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
        Scene.WriteSettings(game);
        Main main = Scene.Start();
        Assert.Equal(game, main.mech3GameLocation);
        Assert.NotNull(main.mechlib);
        Assert.Equal(16, IFF.teams.Count);
    }
}
