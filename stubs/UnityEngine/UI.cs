// Stand-in for the Unity engine: UnityEngine.UI components, and the small parts of UnityEngine.Events,
// UnityEngine.EventSystems and UnityEngine.Networking that the game's usings and signatures name.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}

namespace UnityEngine.Networking
{
    public enum NetworkError : byte
    {
        Ok = 0,
        WrongConnection = 2
    }
}
