using UnityEngine;

/// <summary>
/// Flies the aircraft by a simple model each fixed step: thrust along the nose, drag, gravity along the
/// path, a stall below the stall speed, bank turns, the ground roll and its brakes, and the wind. It
/// lands or crashes on touching the ground and sends its warnings through WarningReceivers.
/// </summary>
public class AircraftController : MonoBehaviour
{
	private const float Gravity = 9.81f;
	private const float MaxThrust = 4f;             // m/s2 at full throttle
	private const float DragCoef = 0.0007f;         // full throttle levels out near 75 m/s
	private const float GearDrag = 0.2f;            // extra share of drag with the gear down
	private const float AirBrakesDrag = 1f;         // extra share of drag with air brakes out
	private const float RollingResistance = 0.3f;   // m/s2
	private const float BrakesDecel = 6f;           // m/s2 on a dry runway
	private const float StallSpeed = 25f;           // m/s
	private const float SafeSpeed = 90f;            // m/s
	private const float PitchRate = 30f;            // deg/s at full input
	private const float RollRate = 60f;
	private const float YawRate = 10f;
	private const float GroundSteerRate = 30f;
	private const float StallPitchDownRate = 15f;
	private const float MaxGroundPitch = 20f;
	private const float MaxTouchdownSink = 3f;      // m/s
	private const float MaxTouchdownBank = 10f;     // deg
	private const float MaxTouchdownPitch = 15f;    // deg
	private const float ProbeHeight = 1f;           // m above the wheels for the terrain rays
	private const float LookAheadTime = 4f;         // s of flight checked for terrain ahead
	private const float PullUpHeight = 100f;
	private const float PullUpSinkSpeed = 15f;

	public float WingSpan = 11f;
	public float GearUpWarningSpeed = 40f;
	public Useful.EventReceivers[] WarningReceivers;

	[HideInInspector] public float Throttle;
	[HideInInspector] public bool GearDown = true;
	[HideInInspector] public bool AirBrakes;
	// Control inputs from -1 to 1; a positive Pitch raises the nose, a positive Roll banks right.
	[HideInInspector] public float Pitch, Roll, Yaw;
	[HideInInspector] public Vector3 WindForce;
	// Grip of the wheel brakes; the weather lowers it in rain.
	[HideInInspector] public float WetFactor = 1f;

	public float ForwardSpeed { get; private set; }
	public float Altitude { get { return transform.position.y; } }
	public float GroundDist { get; private set; }
	public bool IsAirborne { get; private set; }
	public bool IsStalling { get; private set; }
	public float GFactor { get; private set; }
	// Null until a crash, then its reason.
	public string Crashed { get; private set; }

	public bool SystemFailure
	{
		get { return systemFailure; }
		set
		{
			if (value != systemFailure)
				SendWarning(value ? AircraftSounds.WarnType.SystemFailure : AircraftSounds.WarnType.SystemRestored);
			systemFailure = value;
		}
	}

	private bool systemFailure;
	private float sinkSpeed;
	private Vector3 velocity;
	private int rayMask;
	private bool stallOn, pullUpOn, speedCriticalOn, terrainAheadOn;

	void Awake()
	{
		rayMask = Physics.DefaultRaycastLayers & ~(1 << gameObject.layer);
		GFactor = 1f;
		GroundDist = Altitude;
	}

	void FixedUpdate()
	{
		if (Crashed != null)
			return;

		float dt = Time.deltaTime;
		Vector3 pos = transform.position;

		float dragShare = 1f + (GearDown ? GearDrag : 0f) + (AirBrakes && IsAirborne ? AirBrakesDrag : 0f);
		float accel = Throttle * MaxThrust - DragCoef * dragShare * ForwardSpeed * ForwardSpeed - Gravity * transform.forward.y;
		if (!IsAirborne)
			accel -= RollingResistance + (AirBrakes ? BrakesDecel * WetFactor : 0f);
		ForwardSpeed = Mathf.Max(0f, ForwardSpeed + accel * dt);

		Vector3 fwd = transform.forward;
		float heading = Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;
		float pitchAngle = Mathf.Asin(Mathf.Clamp(fwd.y, -1f, 1f)) * Mathf.Rad2Deg;
		if (IsAirborne)
		{
			IsStalling = ForwardSpeed < StallSpeed;
			float pitchDelta = Pitch * PitchRate * dt;
			if (IsStalling && pitchAngle > -30f)
				pitchDelta -= StallPitchDownRate * dt;
			Quaternion rot = transform.rotation * Quaternion.Euler(-pitchDelta, Yaw * YawRate * dt, -Roll * RollRate * dt);
			// A banked aircraft turns toward its lower wing.
			float bank = Mathf.Clamp(Mathf.Asin(Mathf.Clamp(-transform.right.y, -1f, 1f)), -1.4f, 1.4f);
			float turnRate = Mathf.Rad2Deg * Gravity * Mathf.Tan(bank) / Mathf.Max(ForwardSpeed, StallSpeed);
			transform.rotation = Quaternion.AngleAxis(turnRate * dt, Vector3.up) * rot;
			if (IsStalling)
				sinkSpeed += Gravity * (1f - ForwardSpeed / StallSpeed) * dt;
		}
		else
		{
			// The wheels keep the wings level; the nose rises only above the stall speed.
			IsStalling = false;
			heading += Yaw * GroundSteerRate * Mathf.Clamp01(ForwardSpeed / 5f) * dt;
			float pitchInput = ForwardSpeed >= StallSpeed ? Pitch : -1f;
			pitchAngle = Mathf.Clamp(pitchAngle + pitchInput * PitchRate * dt, 0f, MaxGroundPitch);
			transform.rotation = Quaternion.Euler(-pitchAngle, heading, 0f);
		}
		if (!IsStalling)
			sinkSpeed = Mathf.Max(0f, sinkSpeed - Gravity * dt);

		Vector3 prevVelocity = velocity;
		velocity = transform.forward * ForwardSpeed + Vector3.down * sinkSpeed + (IsAirborne ? WindForce : Vector3.zero);
		Vector3 move = velocity * dt;

		RaycastHit hit;
		if (move.sqrMagnitude > 0f && Physics.Raycast(pos + Vector3.up * ProbeHeight, move, out hit, move.magnitude, rayMask) && hit.normal.y < 0.7f)
		{
			Crash("Crashed into the terrain!", hit.point);
			return;
		}

		Vector3 newPos = pos + move;
		float probeTop = Mathf.Max(pos.y, newPos.y) + ProbeHeight;
		bool overGround = Physics.Raycast(new Vector3(newPos.x, probeTop, newPos.z), Vector3.down, out hit, Mathf.Infinity, rayMask);
		float groundY = overGround ? hit.point.y : float.NegativeInfinity;
		if (newPos.y <= groundY)
		{
			newPos.y = groundY;
			if (IsAirborne)
			{
				string reason = TouchdownFault(-velocity.y);
				if (reason != null)
				{
					Crash(reason, newPos);
					return;
				}
				IsAirborne = false;
				IsStalling = false;
				sinkSpeed = 0f;
			}
		}
		else if (!IsAirborne && newPos.y > groundY + 0.1f)
		{
			IsAirborne = true;
		}
		transform.position = newPos;
		GroundDist = overGround ? newPos.y - groundY : Altitude;

		if (dt > 0f)
			GFactor = Vector3.Dot((velocity - prevVelocity) / dt + Vector3.up * Gravity, transform.up) / Gravity;

		UpdateWarning(ref stallOn, IsStalling, AircraftSounds.WarnType.Stall);
		UpdateWarning(ref pullUpOn, IsAirborne && GroundDist < PullUpHeight && velocity.y < -PullUpSinkSpeed, AircraftSounds.WarnType.PullUp);
		UpdateWarning(ref speedCriticalOn, ForwardSpeed > SafeSpeed, AircraftSounds.WarnType.SpeedCritical);
		bool terrainAhead = IsAirborne && velocity.sqrMagnitude > 0f
			&& Physics.Raycast(newPos + Vector3.up * ProbeHeight, velocity, out hit, velocity.magnitude * LookAheadTime, rayMask)
			&& hit.normal.y < 0.7f;
		UpdateWarning(ref terrainAheadOn, terrainAhead, AircraftSounds.WarnType.Warning);
	}

	// Null for a touchdown that rolls on, else the reason of the crash.
	private string TouchdownFault(float sinkRate)
	{
		if (!GearDown)
			return "Crashed! The gear was up on touchdown.";
		if (sinkRate > MaxTouchdownSink)
			return "Crashed! The touchdown was too hard.";
		if (Mathf.Abs(Mathf.Asin(Mathf.Clamp(transform.right.y, -1f, 1f)) * Mathf.Rad2Deg) > MaxTouchdownBank)
			return "Crashed! The wings were not level on touchdown.";
		if (Mathf.Abs(Mathf.Asin(Mathf.Clamp(transform.forward.y, -1f, 1f)) * Mathf.Rad2Deg) > MaxTouchdownPitch)
			return "Crashed! The touchdown was too steep.";
		return null;
	}

	private void Crash(string reason, Vector3 position)
	{
		Crashed = reason;
		transform.position = position;
		ForwardSpeed = 0f;
		velocity = Vector3.zero;
		IsAirborne = false;
		IsStalling = false;
	}

	// A warning is sent when its condition begins.
	private void UpdateWarning(ref bool wasOn, bool isOn, AircraftSounds.WarnType warnType)
	{
		if (isOn && !wasOn)
			SendWarning(warnType);
		wasOn = isOn;
	}

	private void SendWarning(AircraftSounds.WarnType warnType)
	{
		foreach (Useful.EventReceivers receiver in WarningReceivers)
			receiver.SendMessage(warnType, gameObject);
	}
}
