// The start: does what the Unity player and the game's scene do, and no more. It makes the main
// camera, the GameObject with Main (and PlayerInput and NetBench beside it, as the scene has them),
// the GameObject with MainUI, fills the fields the scene fills in the inspector, then runs the
// engine's frame loop until Application.Quit(). Command-line arguments reach Main.Start through
// Environment.GetCommandLineArgs().
using UnityEngine;
using UnityEngine.InputSystem;

public static class Program
{
    public static global::Main BuildScene()
    {
        GameObject cameraObject = new GameObject("Main Camera");
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();

        GameObject mainObject = new GameObject("Main");
        PlayerInput input = mainObject.AddComponent<PlayerInput>();
        mainObject.AddComponent<NetBench>();
        global::Main main = mainObject.AddComponent<global::Main>();
        // The scene's PlayerInput sends the axis actions to Main's handlers.
        Bind(input, "Left right", main.Input_LeftRight);
        Bind(input, "Up down", main.Input_UpDown);
        Bind(input, "Twist", main.Input_Twist);
        Bind(input, "Pitch", main.Input_Pitch);
        Bind(input, "Throttle slider", main.Input_ThrottleSlider);
        Bind(input, "Mouse axis", main.Input_MouseAxis);
        main.prefabs = new Object[] { new Flare(), new Flare(), new Flare() };
        main.teamDescriptions = new string[16];
        for (int i = 0; i < main.teamDescriptions.Length; i++)
        {
            main.teamDescriptions[i] = "Team " + i;
        }

        GameObject uiObject = new GameObject("MainUI");
        uiObject.AddComponent<RectTransform>();
        uiObject.AddComponent<MainUI>();
        return main;
    }

    static void Bind(PlayerInput input, string action, System.Action<InputAction.CallbackContext> handler)
    {
        input.actions[action].performed += handler;
        input.actions[action].canceled += handler;
    }

    public static int Main(string[] args)
    {
        BuildScene();
        EngineLoop.Run(int.MaxValue);
        return 0;
    }
}
