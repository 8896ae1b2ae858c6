using SimpleJSON;
using UnityEngine;

/// <summary>
/// A chassis definition: the reader block dfn_&lt;chassis&gt; as JSON.
/// </summary>
public class ZMechDFN
{
    public Mech.Chassis chassis;
    public JSONNode data;

    private bool _torsoLimitsRead;
    private Vector3 _torso_limits;
    // "torso_limits": [twist either way, lowest pitch, highest pitch], in degrees.
    public Vector3 torso_limits
    {
        get
        {
            if (!_torsoLimitsRead)
            {
                JSONNode l = data["torso_limits"];
                _torso_limits = new Vector3(l[0].AsFloat, l[1].AsFloat, l[2].AsFloat);
                _torsoLimitsRead = true;
            }
            return _torso_limits;
        }
    }

    // Walks a "a/b/c" path of keys down from root; null when a key is missing.
    public static JSONNode ZRDnode(JSONNode root, string path)
    {
        JSONNode node = root;
        foreach (string key in path.Split('/'))
        {
            node = node[key];
            if (node == null)
            {
                return null;
            }
        }
        return node;
    }
}
