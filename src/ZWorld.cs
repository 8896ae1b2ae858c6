using System.Collections.Generic;
using UnityEngine;

public class ZWorld
{
    public string name;

    // Left, top, right, bottom.
    public Vector4 area;

    // Row (y), then column (x).
    public Dictionary<int, Dictionary<int, ZPartition>> partitions = new Dictionary<int, Dictionary<int, ZPartition>>();

    public Color fogColor;

    // Start, end.
    public Vector2 fogRange;

    public Vector2 fogAltitude;
}
