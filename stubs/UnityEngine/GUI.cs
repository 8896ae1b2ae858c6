// Stand-in for the Unity engine: immediate-mode GUI. Labels and buttons are kept as texts per frame
// (EngineLoop.guiTexts, printed when they change); with no screen, layout groups place nothing.
namespace UnityEngine
{
    public class GUIStyle
    {
    }

    public class GUISkin
    {
        public GUIStyle box { get; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; } = new GUISkin();
    }

    public static class GUILayout
    {
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void EndArea()
        {
        }

        public static void BeginVertical(GUIStyle style)
        {
        }

        public static void BeginVertical()
        {
        }

        public static void EndVertical()
        {
        }

        public static void BeginHorizontal()
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text)
        {
            EngineLoop.drawn.Add(text);
        }

        // True when the host clicked this text (EngineLoop.Click) for this frame.
        public static bool Button(string text)
        {
            EngineLoop.drawn.Add(text);
            return EngineLoop.clicked.Remove(text);
        }
    }
}
