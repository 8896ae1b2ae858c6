using System;
using UnityEngine;

// An object of a networked area, as the server keeps it (NetWrapper.customAreaAssets).
[Serializable]
public class AreaAsset
{
    public enum Type
    {
        OpPoint
    }

    [Serializable]
    public class PDU
    {
        // The shard (world id) the asset belongs to.
        public int shardChannel;
    }

    public Type type;
    public PDU pdu;

    // Owning team, a key of IFF.teams; -1 = none.
    public int iff = -1;
    public Vector3 spawnLocation;
    public float angle;
    public bool selectable;
    public bool contested;

    // 0..1; a contested point counts for respawns only at 1.
    public float deployProgress;

    private OpPointNode node;

    // Puts the asset's object into the world at its spawn location. An object that is still there
    // is kept unless force is set; then it is made anew.
    public void ReDeploy(bool force)
    {
        if (node != null)
        {
            if (!force)
            {
                node.transform.position = spawnLocation;
                node.transform.rotation = Quaternion.Euler(0f, angle, 0f);
                return;
            }

            UnityEngine.Object.Destroy(node.gameObject);
        }

        GameObject go = new GameObject("OpPoint");
        go.transform.position = spawnLocation;
        go.transform.rotation = Quaternion.Euler(0f, angle, 0f);
        node = go.AddComponent<OpPointNode>();
        node.localAsset = this;
    }
}
