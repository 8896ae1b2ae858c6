using System.Collections.Generic;
using UnityEngine;

// The damage colliders of one unit, by section.
public class UnitColliderManager : MonoBehaviour
{
	private List<UnitColliderPart> _parts;

	public List<UnitColliderPart> parts
	{
		get
		{
			if (_parts == null)
			{
				_parts = new List<UnitColliderPart>();
			}
			return _parts;
		}
	}

	// A lost section stops taking hits.
	public void RemovePart(Critical.MechPart p)
	{
		foreach (UnitColliderPart part in parts)
		{
			if ((part.mechPart & p) != 0)
			{
				part.GetComponent<Collider>().enabled = false;
			}
		}
	}
}
