using UnityEngine;

// The mech's movement body, on the mech's own object: speeds, turning, jumping and the ground.
public class MechNode : MonoBehaviour
{
	// Degrees a second at full stick.
	private const float turnRate = 45f;

	public Vector3 slopeNormal = Vector3.up;
	public bool airborne;
	// Signed: forward above zero, reverse below.
	public float speedTarget;
	public float topForwardSpeed;
	// Zero or less.
	public float topBackwardSpeed;
	public bool constantThrottle;
	public float speedForward;
	// Zero or less.
	public float speedBackward;
	public float speedVertical;
	public float turningSpeedStick = 1f;
	public float turningSpeed_L;
	public float turningSpeed_R;
	public bool leftNeed;
	public bool rightNeed;

	public float absoluteSpeedNormalized
	{
		get
		{
			return topForwardSpeed > 0f ? Mathf.Clamp01(Mathf.Abs(speedForward + speedBackward) / topForwardSpeed) : 0f;
		}
	}

	private void Update()
	{
		float dt = Time.deltaTime;
		turningSpeed_L = Mathf.MoveTowards(turningSpeed_L, leftNeed ? turningSpeedStick : 0f, dt * 4f);
		turningSpeed_R = Mathf.MoveTowards(turningSpeed_R, rightNeed ? turningSpeedStick : 0f, dt * 4f);
		transform.rotation = transform.rotation * Quaternion.Euler(0f, (turningSpeed_R - turningSpeed_L) * turnRate * dt, 0f);

		float acc = Main.throttleAcc * 4f * dt;
		speedForward = Mathf.MoveTowards(speedForward, Mathf.Max(speedTarget, 0f), acc);
		speedBackward = Mathf.MoveTowards(speedBackward, Mathf.Min(speedTarget, 0f), acc);
		Vector3 move = transform.forward * ((speedForward + speedBackward) * dt);
		if (airborne)
		{
			speedVertical -= 9.81f * dt;
			move = move + Vector3.up * (speedVertical * dt);
		}
		transform.position = transform.position + move;

		// Walking follows the ground down up to 2 units a frame; a falling body lands on it.
		RaycastHit hit;
		float reach = airborne ? Mathf.Max(0f, -speedVertical * dt) : 2f;
		if (Physics.Raycast(transform.position + Vector3.up, Vector3.down, out hit, 1f + reach, Main.layer_solidGround))
		{
			slopeNormal = hit.normal;
			if (!airborne || speedVertical <= 0f)
			{
				airborne = false;
				speedVertical = 0f;
				transform.position = hit.point;
			}
		}
		else
		{
			slopeNormal = Vector3.up;
		}
	}
}
