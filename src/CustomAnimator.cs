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
	private Quaternion bodyRest = Quaternion.identity;
	private float lean;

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

	private void Start()
	{
		bodyRest = body.localRotation;
	}

	private void Update()
	{
		customTimer += Time.deltaTime;
		// The body tips over 90 degrees a second and rises the same way.
		float target = 0f;
		if (_state == State.FallenForward || _state == State.Collapsed)
		{
			target = 80f;
		}
		else if (_state == State.FallenBackward)
		{
			target = -80f;
		}
		lean = Mathf.MoveTowards(lean, target, 90f * Time.deltaTime);
		body.localRotation = bodyRest * Quaternion.Euler(lean, 0f, 0f);
	}
}
