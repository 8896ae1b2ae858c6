/*
 * Ties a scene GameObject back to the ZNode it was built from.
 */
using UnityEngine;

public class ZNodeInstance : MonoBehaviour
{
    public ZNode zNode;
}
