using System.Collections.Generic;
using UnityEngine;

// The op-point capture HUD, kept beside Main: one line per op point with its owner and, while
// contested, its deploy progress.
public class CapturePanel : MonoBehaviour
{
    public static void Create()
    {
        if (Main.reader.GetComponent<CapturePanel>() == null)
        {
            Main.reader.gameObject.AddComponent<CapturePanel>();
        }
    }

    void OnGUI()
    {
        List<OpPointNode> ops = Main.reader.opPointNodes;
        for (int i = 0; i < ops.Count; i++)
        {
            AreaAsset asset = ops[i].localAsset;
            string line = "OP " + (i + 1) + ": " + (IFF.teams.TryGetValue(asset.iff, out IFF team) ? team.title : "Neutral");
            if (asset.contested)
            {
                line += " (contested " + Mathf.RoundToInt(asset.deployProgress * 100f) + "%)";
            }

            GUILayout.Label(line);
        }
    }
}
