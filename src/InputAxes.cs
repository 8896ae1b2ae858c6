using UnityEngine;

public class InputAxes
{
    public float leftRight;
    public float upDown;
    public float twist;
    public float pitch;
    public float throttleSlider;
    public Vector2 mouseAxis;

    // The slider as the mech reads it: within -1..1, and 0 while it rests near the middle.
    public float throttleSliderP
    {
        get { return Mathf.Abs(throttleSlider) < 0.05f ? 0f : Mathf.Clamp(throttleSlider, -1f, 1f); }
    }
}
