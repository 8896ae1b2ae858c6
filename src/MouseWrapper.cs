using UnityEngine;
using UnityEngine.InputSystem;

public static class MouseWrapper
{
    // Moves the system cursor to a screen position.
    public static void SetMouse(Vector2 position)
    {
        Mouse.current.WarpCursorPosition(position);
    }
}
