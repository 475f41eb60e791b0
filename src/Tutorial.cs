using UnityEngine;

/// <summary>
/// Runs the tutorial boxes of the HUD's sequence while route 1 is flown: FlightParamsIndicators'
/// TutorialMobiles under touch controls, else TutorialDesktop.
/// </summary>
public class Tutorial : MonoBehaviour
{
	/// <summary>
	/// One value per box of the tutorial sequence, in order.
	/// </summary>
	public enum TutorialSteps
	{
		Welcome,
		ThrottleUp,
		TakeOff,
		GearUp,
		Checkpoints,
		ThrottleToZero,
		GearDown,
		Brakes,
	}

	// The route being flown; 99 in free flight.
	public static int LevelNumber;
	public static Tutorial instance;

	private FlightParamsIndicators indicators;
	private AircraftController aircraft;

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		indicators = FindObjectOfType<FlightParamsIndicators>();
	}

	public void InitializeTutorial()
	{
		indicators.CrtTutorial.Reset();
		indicators.CrtTutorial.IsOn = true;
	}

	public void DisableTutorial()
	{
		indicators.CrtTutorial.Reset();
		indicators.CrtTutorial.IsOn = false;
	}

	public void SetTutorialState(TutorialSteps step)
	{
		indicators.CrtTutorial.SetCrtBox((int)step);
	}

	void Update()
	{
		if (aircraft == null)
			aircraft = FindObjectOfType<AircraftController>();
		if (aircraft != null)
			indicators.CrtTutorial.UpdateSequence(Time.deltaTime, aircraft);
	}
}
