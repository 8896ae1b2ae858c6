/*
 * A light's parameters; color is a Vector3, not a Unity Color.
 */
using UnityEngine;

public class ZLight
{
    // Radians.
    public Vector3 direction;

    public float diffuse;

    public float ambient;

    public Vector3 color;

    public Vector2 range;

    public uint partition;
}
