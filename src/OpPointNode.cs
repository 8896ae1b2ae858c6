using System.Collections.Generic;
using UnityEngine;

// An op point in the world. It is listed in Main.opPointNodes while it exists.
public class OpPointNode : MonoBehaviour
{
    public AreaAsset localAsset;

    void Awake()
    {
        Main.reader.opPointNodes.Add(this);
    }

    void OnDestroy()
    {
        Main.reader.opPointNodes.Remove(this);
    }

    // The point after current, wrapping to the first; the first when current is not listed.
    public static OpPointNode NextOpPoint(List<OpPointNode> nodes, OpPointNode current)
    {
        return nodes[(nodes.IndexOf(current) + 1) % nodes.Count];
    }

    // The point before current, wrapping to the last; the last when current is not listed.
    public static OpPointNode PrevOpPoint(List<OpPointNode> nodes, OpPointNode current)
    {
        int i = nodes.IndexOf(current);
        return nodes[i <= 0 ? nodes.Count - 1 : i - 1];
    }
}
