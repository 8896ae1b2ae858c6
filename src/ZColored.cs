/*
 * A flat colour plus an alpha byte; ZMaterial copies only color.
 */
using UnityEngine;

public class ZColored
{
    public Color32 color;

    public byte alpha;
}
