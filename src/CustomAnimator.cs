using System.Linq;
using UnityEngine;

// The mech's body poses: standing, lying after a fall, getting up, collapsed when destroyed.
public class CustomAnimator : MonoBehaviour
{
	public enum State
	{
		Idle,
		FallenForward,
		FallenBackward,
		GetUpForward,
		GetUpBackward,
		Collapsed
	}

	// Seconds in the current state.
	public float customTimer;
	public Transform body;
	private State _state;
	private Animation anim;
	private MechNode mNode;

	public State state
	{
		get
		{
			return _state;
		}
		set
		{
			if (_state != value)
			{
				customTimer = 0f;
			}
			_state = value;
		}
	}

	// The chassis' motions become clips on the model, named <chassis codename>_<motion>: one per
	// state (idle, fallenforward, ...) and walk. A missing motion plays nothing.
	private void Start()
	{
		Mech mech = GetComponent<Mech>();
		mNode = mech.mNode;
		var motions = Mech.ChassisFromGame(mech.chassis) == Mech.ChassisGame.PM ? Main.reader.motionsPM : Main.reader.motions;
		anim = body.gameObject.AddComponent<Animation>();
		foreach (string motion in System.Enum.GetNames(typeof(State)).Append("walk").Select(n => n.ToLowerInvariant()))
		{
			if (motions.TryGetValue(mech.chassis.ToString().ToLowerInvariant() + "_" + motion, out var m))
			{
				anim.AddClip(Main.GenerateClip(m, body), motion);
				anim[motion].wrapMode = motion == "walk" ? WrapMode.Loop : WrapMode.ClampForever;
			}
		}
	}

	private void Update()
	{
		customTimer += Time.deltaTime;
		// Moving on the ground, the walk motion loops, a second of it every 16 units: the two steps
		// of the step phase in Mech.AnimUpdate.
		float speed = mNode.speedForward + mNode.speedBackward;
		string motion = _state == State.Idle && speed != 0f && !mNode.airborne ? "walk" : _state.ToString().ToLowerInvariant();
		if (anim[motion] == null)
		{
			anim.Stop();
		}
		else
		{
			anim[motion].speed = motion == "walk" ? speed / 16f : 1f;
			anim.Play(motion);
		}
	}
}
