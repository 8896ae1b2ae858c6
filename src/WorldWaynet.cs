/*
 * Makes one marker GameObject per waynet node at a world position and records each in the static
 * gizmos list, which stays filled across worlds until it is cleared. Create returns the
 * WorldWaynet component added to the new object.
 */
using System.Collections.Generic;
using UnityEngine;

// Marker object for one waynet node. ZRoot.ClearNodeData removes them with the world.
public class WorldWaynet : MonoBehaviour
{
    private static List<GameObject> _gizmos;

    internal static List<GameObject> gizmos
    {
        get
        {
            if (_gizmos == null)
            {
                _gizmos = new List<GameObject>();
            }

            return _gizmos;
        }
    }

    public static WorldWaynet Create(string name, Vector3 position)
    {
        GameObject go = new GameObject(name);
        go.transform.position = position;
        gizmos.Add(go);
        return go.AddComponent<WorldWaynet>();
    }
}
