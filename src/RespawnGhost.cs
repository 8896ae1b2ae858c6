using System;
using UnityEngine;

// Runs a respawn on its first Update, a frame after it was made, when the dying mech is gone;
// then removes itself.
public class RespawnGhost : MonoBehaviour
{
	public Action StartCommands;

	private void Update()
	{
		if (StartCommands != null)
		{
			StartCommands();
		}
		Destroy(gameObject);
	}
}
