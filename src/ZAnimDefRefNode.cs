using UnityEngine;

// Marks a world object as part of an animation, so aiming at it can target that animation's
// structure.
public class ZAnimDefRefNode : MonoBehaviour
{
    public AnimDef parentAnimDef;
}
