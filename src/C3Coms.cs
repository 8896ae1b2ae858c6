using UnityEngine;

/// <summary>
/// Scene object of a working C3 master or slave unit.
/// </summary>
public class C3Coms : MonoBehaviour
{
    public enum C3Type
    {
        Master,
        Slave
    }

    public Critical owner;
    public C3Type c3Type;
}
