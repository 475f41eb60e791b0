using UnityEngine;

/// <summary>
/// Steers the AircraftController beside it from the keys, and from the HUD's three joysticks and its
/// gear and brakes buttons, whose messages FlightParamsIndicators points at the aircraft under touch
/// controls. Keys: W/S throttle up/down, Down/Up arrows nose up/down, Left/Right arrows roll, A/D yaw,
/// G gear, B brakes.
/// </summary>
public class AircraftUserInput : MonoBehaviour
{
	private const float ThrottleRate = 0.5f; // throttle change per second at full input

	// No input while true.
	public bool Suspended { get; set; }
	public Useful.SimpleVoidDelegate PlayClickSound;

	private AircraftController aircraft;
	private Vector2 rollPitchStick;
	private float throttleStick;
	private float yawStick;

	void Awake()
	{
		aircraft = GetComponent<AircraftController>();
	}

	void Update()
	{
		if (Suspended)
		{
			aircraft.Pitch = aircraft.Roll = aircraft.Yaw = 0f;
			return;
		}

		float throttleInput = Mathf.Clamp(Axis(KeyCode.W, KeyCode.S) + throttleStick, -1f, 1f);
		aircraft.Throttle = Mathf.Clamp01(aircraft.Throttle + throttleInput * ThrottleRate * Time.deltaTime);
		// As with a stick, pulling back (Down, or the stick dragged down) raises the nose.
		aircraft.Pitch = Mathf.Clamp(Axis(KeyCode.DownArrow, KeyCode.UpArrow) - rollPitchStick.y, -1f, 1f);
		aircraft.Roll = Mathf.Clamp(Axis(KeyCode.RightArrow, KeyCode.LeftArrow) + rollPitchStick.x, -1f, 1f);
		aircraft.Yaw = Mathf.Clamp(Axis(KeyCode.D, KeyCode.A) + yawStick, -1f, 1f);

		if (Input.GetKeyDown(KeyCode.G))
			OnGearButton();
		if (Input.GetKeyDown(KeyCode.B))
			OnBrakesButton();
	}

	private static float Axis(KeyCode positive, KeyCode negative)
	{
		return (Input.GetKey(positive) ? 1f : 0f) - (Input.GetKey(negative) ? 1f : 0f);
	}

	// Joystick events
	void OnThrottleStick(Vector2 value)
	{
		throttleStick = value.y;
	}

	void OnRollPitchStick(Vector2 value)
	{
		rollPitchStick = value;
	}

	void OnYawStick(Vector2 value)
	{
		yawStick = value.x;
	}

	// Button events
	void OnGearButton()
	{
		// The gear stays down while the wheels carry the aircraft.
		if (Suspended || (aircraft.GearDown && !aircraft.IsAirborne))
			return;
		aircraft.GearDown = !aircraft.GearDown;
		if (PlayClickSound != null)
			PlayClickSound();
	}

	void OnBrakesButton()
	{
		if (Suspended)
			return;
		aircraft.AirBrakes = !aircraft.AirBrakes;
		if (PlayClickSound != null)
			PlayClickSound();
	}
}
