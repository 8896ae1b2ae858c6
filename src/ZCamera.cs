/*
 * Holds a camera's clip and field-of-view values, each as a pair of floats.
 */
using UnityEngine;

public class ZCamera
{
    public Vector2 clip;

    public Vector2 fov;
}
