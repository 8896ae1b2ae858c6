/*
 * Display settings: a clear colour stored as a Vector3, and a resolution pair.
 */
using UnityEngine;

public class ZDisplay
{
    public Vector3 clear_color;

    public Vector2 resolution;
}
