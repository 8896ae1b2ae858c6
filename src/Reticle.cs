using UnityEngine;

public class Reticle : MonoBehaviour
{
    // Screen position the mech aims at.
    public Vector2 savedMousePosition;

    // The reticle follows the mouse, except while the player's torso is locked; the mech then
    // centres it and, on unlocking, puts mouse and reticle back.
    void Update()
    {
        Mech player = Main.reader != null ? Main.reader.playerMech : null;
        if (player == null || !player.torsoTwistLock)
        {
            savedMousePosition = Main.mousePosition;
        }
    }

    public void ToCenter(bool moveMouse)
    {
        savedMousePosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
        if (moveMouse)
        {
            MouseWrapper.SetMouse(savedMousePosition);
        }
    }
}
