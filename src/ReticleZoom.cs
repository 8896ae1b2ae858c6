using UnityEngine;

// The zoom window around the reticle.
public class ReticleZoom : MonoBehaviour
{
    public enum Mode
    {
        Open,
        Closed
    }

    // Keeps the window open after the zoom button is released.
    public bool lockedMode;
    public Mode mode = Mode.Closed;
}
