// Stand-in for the Unity engine: Screen, Resolution, Display and the main window (there is no window).
namespace UnityEngine
{
    public enum FullScreenMode
    {
        FullScreenWindow = 1
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public struct DisplayInfo
    {
        public int width;
        public int height;
    }

    public class Display
    {
        public static Display[] displays = { new Display() };

        public bool active { get; private set; }

        public void Activate()
        {
            active = true;
        }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;
        public static Vector2Int mainWindowPosition { get; private set; }

        /// <summary>
        /// The list is fixed here, where Unity lists the modes the monitor supports.
        /// </summary>
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720 },
            new Resolution { width = 1920, height = 1080 }
        };

        public static DisplayInfo mainWindowDisplayInfo
        {
            get { return new DisplayInfo { width = width, height = height }; }
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The new size takes effect at once here, where Unity applies it when the current
            // frame ends.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }

        public static AsyncOperation MoveMainWindowTo(ref DisplayInfo display, Vector2Int position)
        {
            mainWindowPosition = position;
            return new AsyncOperation();
        }
    }
}
