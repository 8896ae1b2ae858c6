using UnityEngine;

// Sits beside a damage collider (layer 10) and names the unit and section it belongs to.
public class UnitColliderPart : MonoBehaviour
{
	public Mech mechOwner;
	public UnitEntity unit;
	public Critical.MechPart mechPart;
}
