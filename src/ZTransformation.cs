/*
 * Rotation, translation and scale; scale starts at (1, 1, 1), not zero.
 */
using UnityEngine;

public class ZTransformation
{
    // Radians.
    public Vector3 rotation;

    public Vector3 translation;

    public Vector3 scale = Vector3.one;
}
