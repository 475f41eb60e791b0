/*
 * Drives the flight HUD every frame from the AircraftController passed to ResetAircraft, covering
 * numeric readouts, fading messages, blinking warning colours, the speed needle, a zooming minimap
 * and an arrow pointing at the current checkpoint. Start must run first because it captures the
 * default colours and minimap scales that later updates restore or multiply. Update does nothing
 * until ResetAircraft supplies a non-null aircraft. NewCheckpoint, OnDisplayWarningMessage and
 * OnLightningStrike only set text, timers or start a coroutine, and Update's helpers count those
 * timers down. LightningStrike and OnLightningStrike share lightningTimeLeft, so a second strike
 * extends the running flicker instead of starting another.
 */
using System.Collections;
using UnityEngine;

public class FlightParamsIndicators : MonoBehaviour
{
	/// <summary>
	/// Used for messages near the end of a route. Because the fade only begins once the timer drops
	/// below TimeDisplayMessage, these messages stay fully opaque for about 10000 seconds,
	/// effectively until they are replaced.
	/// </summary>
	private const float TimeDisplayMessageLong = 10000.0f;
	
	public UILabel ThrottleLabel;
	public UILabel AltitudeLabel;
	public UILabel GroundDistLabel;
	public UILabel BrakesLabel;
	public UILabel GearLabel;
	public UILabel GFactorLabel;
	public UILabel StallLabel;
	public UILabel MessageLabel;
	public UILabel WarningMessageLabel;
	/// <summary>
	/// Serves both as the display time of short messages and as the fade window, so it also shapes
	/// the fade of long messages.
	/// </summary>
	public float TimeDisplayMessage = 2.5f;
	public Transform SpeedIndicator;
	public float IndicatorAngleZeroSpeed = 120.0f;
	public float IndicatorAngleMaxSpeed = -120.0f;
	/// <summary>
	/// Compared against speed converted to km/h, so it is the speed at which the needle reaches
	/// IndicatorAngleMaxSpeed.
	/// </summary>
	public float DialMaxSpeed = 1000.0f;
	public UIWidget SpeedDial;
	public AxJoystick ThrottleJoystick;
	public AxJoystick RollPitchJoystick;
	public AxJoystick YawJoystick;
	public UIButtonMessage GearButton;
	public UIButtonMessage BrakesButton;
	public UIWidget GearButtonLabel;
	public UIWidget BrakesButtonLabel;
	public UIWidget CamTrackLabel;
	public UIButton CamTrackButton;
	public UISprite ArrowCheckpoint;
	public UIWidget MiniMapIslands;
	public UIWidget MiniMapIconAircraft;
	public float MiniMapIslandsRealHalfSize = 30000.0f;
	/// <summary>
	/// Below this distance from the map origin the minimap keeps its original scale, and beyond it
	/// the map shrinks proportionally.
	/// </summary>
	public float MiniMapStartZoomAtHalfSize = 27000.0f;
	public Transform MiniMapGrid;
	public float MiniMapOffsetXWS;
	public float MiniMapOffsetZWS;

	[HideInInspector] public ActiveTutorial TutorialDesktop;
	[HideInInspector] public ActiveTutorial TutorialMobiles;

	/// <summary>
	/// Picks the tutorial instance that matches the current control scheme, so tutorial events
	/// reach only the active one.
	/// </summary>
	public ActiveTutorial CrtTutorial {
		get { return Useful.UseTouchControls ? TutorialMobiles : TutorialDesktop; }
	}

	private AircraftController aircraft;
	private float messageTimer;
	private float warningMessageTimer;
	/// <summary>
	/// Cycles from 0 to 1 with a period of 0.5 seconds, and every blinking warning switches colour
	/// at its 0.5 midpoint.
	/// </summary>
	private float warningAnim;
	private Transform checkpointPos;
	static private readonly Color WarningColor = new Color (1.0f, 0.7f, 0.0f);
	private Color defaultGearButtonColor;
	private Color defaultBrakesButtonColor;
	private Color defaultGearLabelColor;
	private Color defaultBrakesLabelColor;
	private Color defaultStallLabelColor;
	private Color defaultCamTrackLabelColor;
	private float miniMapIslandsOriginalSize;
	private float miniMapIconAircraftOriginalSize;
	/// <summary>
	/// Shared between the lightning coroutine and OnLightningStrike, and it is positive only while
	/// a flicker is running.
	/// </summary>
	private float lightningTimeLeft;

	public UISprite m_gearSwitch;
	public UISprite m_airBrakes;
	

	void Start()
	{
		// On desktop the on-screen joysticks and buttons are hidden by disabling their parent
		// objects.
		if (!Useful.UseTouchControls) {
			ThrottleJoystick.transform.parent.gameObject.SetActive (false);
			RollPitchJoystick.transform.parent.gameObject.SetActive (false);
			YawJoystick.transform.parent.gameObject.SetActive (false);
			GearButton.transform.parent.gameObject.SetActive (false);
			BrakesButton.transform.parent.gameObject.SetActive (false);
		}

		// These defaults are what the warning code restores after blinking, so they must be read
		// before any Update changes the colours.
		defaultGearButtonColor = GearButtonLabel.color;
		defaultBrakesButtonColor = BrakesButtonLabel.color;
		defaultGearLabelColor = GearLabel.color;
		defaultBrakesLabelColor = BrakesLabel.color;
		defaultStallLabelColor = StallLabel.color;
		defaultCamTrackLabelColor = CamTrackLabel.color;
		miniMapIslandsOriginalSize = MiniMapIslands.transform.localScale.x;
		miniMapIconAircraftOriginalSize = MiniMapIconAircraft.transform.localScale.x;
	}

	// newAircraft is null when returning in menu
	public void ResetAircraft (AircraftController newAircraft, Transform firstCheckpointPos, int idxRoute = -1)
	{
		aircraft = newAircraft;
		if (Useful.UseTouchControls) {
			// With a null aircraft the touch controls get a null receiver, so they stop sending
			// input to the previous aircraft.
			var target = newAircraft != null ? newAircraft.gameObject : null;
			ThrottleJoystick.eventReceiver = target;
			RollPitchJoystick.eventReceiver = target;
			YawJoystick.eventReceiver = target;
			GearButton.target = target;
			BrakesButton.target = target;
		}
		if (newAircraft != null) {
			ThrottleJoystick.ResetThumbPos ();
			RollPitchJoystick.ResetThumbPos ();
			YawJoystick.ResetThumbPos ();
			messageTimer = 0.0f;
			warningMessageTimer = 0.0f;
			checkpointPos = firstCheckpointPos;
			// The camera-track button is shown only on routes other than free flight.
			CamTrackButton.gameObject.SetActive (idxRoute != FlightRoutesManager.IdxFreeflightRoute);
		}
		else {
			CamTrackButton.gameObject.SetActive (false);
		}
	}

	public void ChangeCamTrackLabelColor (bool activated)
	{
		CamTrackLabel.color = activated ? WarningColor : defaultCamTrackLabelColor;
	}

	public void NewCheckpoint (bool collected, int newCheckpoint, Transform newCheckpointPos, int remainingCheckpoints = -1)
	{
		CrtTutorial.ReceiveCheckpointChange (newCheckpoint);
		// Values at or above FlagNoCheckpoints are checkpoint events, and lower values report the
		// final landing or crash.
		if (newCheckpoint >= FlightRoutesManager.FlagNoCheckpoints) {
			MessageLabel.text = collected ? "Checkpoint Collected!" : "Checkpoint Missed!";

			if (remainingCheckpoints == 1) {
				Tutorial.instance.SetTutorialState (Tutorial.TutorialSteps.ThrottleToZero);
			}

			// With more than 3 remaining the message is short. With 3 it reads "only 3 checkpoints
			// left" and with 1 the singular text is used, both on the long timer. With 0 or the
			// default -1 the landing instruction is shown.
			if (remainingCheckpoints > 3) {
				messageTimer = TimeDisplayMessage;
			}
			else {
				if (remainingCheckpoints > 1) {
					MessageLabel.text += string.Format ("\nPrepare for landing,\nonly {0} checkpoints left", remainingCheckpoints);
				}
				else if (remainingCheckpoints == 1) {
					MessageLabel.text += "\nPrepare for landing,\nonly 1 checkpoint left";
				}
				else {
					MessageLabel.text += "\nLand on the runway\nand stop in the marked area";
				}
				messageTimer = TimeDisplayMessageLong;
			}
		}
		else {
			MessageLabel.text = collected ? "Landed Successfully!" : "Crashed!";
			messageTimer = TimeDisplayMessage;
		}
		checkpointPos = newCheckpointPos;
	}

	public void ProcessTutorialButton (object continueButtonPressed)
	{
		// Skip passes null and ends the tutorial.
		if (continueButtonPressed == null) {
			Tutorial.instance.DisableTutorial ();
		}
		else {
			// A non-null argument that is not a GameObject reaches the tutorial as null through
			// the as cast.
			CrtTutorial.ReceiveBoxButtonPress (continueButtonPressed as GameObject);
		}
	}

	void Update()
	{
		if (aircraft == null) {
			return; // if null, return from here
		} // ResetAircraft has been be called with an aircraft
		MainLabelsUpdate ();
		MessageLabelUpdate ();
		WarningsUpdate ();
		SpeedIndicatorUpdate ();
		MiniMapUpdate ();
		CheckpointArrowUpdate ();
	}

	void MainLabelsUpdate()
	{
		// Throttle is a fraction, so 0.456 displays as "46%".
		ThrottleLabel.text = string.Format ("{0:F0}%", aircraft.Throttle * 100.0f);
		AltitudeLabel.text = string.Format ("{0:F0}m", aircraft.Altitude);
		GroundDistLabel.text = string.Format ("{0:F0}m", aircraft.GroundDist);
		BrakesLabel.text = string.Format ("{0}", aircraft.AirBrakes ? "ON" : "OFF");
		GearLabel.text = string.Format ("{0}", aircraft.GearDown ? "DOWN" : "UP");
		GFactorLabel.text = string.Format ("{0:F1} G", aircraft.GFactor);
	}

	void MessageLabelUpdate ()
	{
		// Alpha is 1 - (1 - t/TimeDisplayMessage)^5. With the default 2.5, a timer of 1.25 gives
		// alpha about 0.97, and alpha reaches 0 when the timer crosses zero. InverseLerp clamps,
		// so the label stays invisible once the timer is negative and this block stops.
		if (messageTimer >= 0.0f) {
			messageTimer -= Useful.RealDT;
			float fadeAnim = Mathf.Pow (1.0f - Mathf.InverseLerp(0.0f, TimeDisplayMessage, messageTimer), 5.0f);
			var color = MessageLabel.color;
			color.a = 1.0f - fadeAnim;
			MessageLabel.color = color;
		}
	}

	void UpdateButton (UISprite targetBtn, bool pressed)
	{			
		// A pressed state selects the left switch sprite.
		targetBtn.spriteName = (pressed ?  "_0000_Switch_left" : "_0001_Switch_right");
	}

	void WarningsUpdate ()
	{
		// The timer is set to 1.1 by OnDisplayWarningMessage, and the text is cleared only on the
		// frame the timer crosses zero.
		if (warningMessageTimer >= 0.0f) {
			warningMessageTimer -= Time.deltaTime;
			if (warningMessageTimer < 0.0f) {
				WarningMessageLabel.text = string.Empty;
			}
		}
		warningAnim = (warningAnim + Time.deltaTime * 2.0f) % 1.0f;

		UpdateButton (m_gearSwitch, aircraft.GearDown);
		UpdateButton (m_airBrakes, aircraft.AirBrakes);

		// With the gear down at or below GearUpWarningSpeed the labels stay solid warning colour.
		// Above that speed they blink. With the gear up they use their defaults.
		if (aircraft.GearDown) {
			if (aircraft.ForwardSpeed > aircraft.GearUpWarningSpeed && warningAnim < 0.5f) {
				GearButtonLabel.color = defaultGearButtonColor;
				GearLabel.color = defaultGearLabelColor;
			}
			else {
				GearLabel.color = WarningColor;
				GearButtonLabel.color = WarningColor;
				
			}
		}
		else {
			GearButtonLabel.color = defaultGearButtonColor;
			GearLabel.color = defaultGearLabelColor;
		}
		// Air brakes blink for as long as they are on.
		if (aircraft.AirBrakes && warningAnim > 0.5f) {
			BrakesLabel.color = WarningColor;
			BrakesButtonLabel.color = WarningColor;
		}
		else {
			BrakesButtonLabel.color = defaultBrakesButtonColor;
			BrakesLabel.color = defaultBrakesLabelColor;
		}
		if (aircraft.IsStalling) {
			// The enabled state is written only when it changes.
			if (!StallLabel.enabled) {
				StallLabel.enabled = true;
			}
			StallLabel.color = warningAnim > 0.5f ? WarningColor : defaultStallLabelColor;
		}
		else if (StallLabel.enabled) {
			StallLabel.enabled = false;
		}
	}

	void SpeedIndicatorUpdate ()
	{
		// Treats ForwardSpeed as m/s. At 100 the speed is 360 km/h, the ratio is 0.36, and the
		// needle sits at 120 + 0.36 × (-240) = 33.6 degrees with the defaults.
		float kmphSpeed = aircraft.ForwardSpeed * 3.6f;
		Vector3 eulers = SpeedIndicator.localEulerAngles;
		eulers.z = IndicatorAngleZeroSpeed +
			Mathf.Clamp01 (kmphSpeed / DialMaxSpeed) * (IndicatorAngleMaxSpeed - IndicatorAngleZeroSpeed);
		SpeedIndicator.localEulerAngles = eulers;
	}

	void MiniMapUpdate ()
	{
		var posWSaircraft = aircraft.transform.position;
		posWSaircraft.x -= MiniMapOffsetXWS;
		posWSaircraft.z -= MiniMapOffsetZWS;

		float yaw = -aircraft.transform.eulerAngles.y;

		float maxCoord = Mathf.Max (Mathf.Abs (posWSaircraft.x), Mathf.Abs (posWSaircraft.z));
		// The larger axis distance drives the zoom. At 54000 with a 27000 threshold the ratio is
		// 0.5, and anywhere inside 27000 it stays 1.
		float sizeRatio = 1.0f / Mathf.Max (1.0f, maxCoord / MiniMapStartZoomAtHalfSize);

		float minimapIslandsSize = miniMapIslandsOriginalSize * sizeRatio;
		Useful.ChangeTransformLocalScale (MiniMapIslands.transform, Useful.ElemName.XY, minimapIslandsSize, minimapIslandsSize);
		// Dividing the map's scale by the full real width (twice the half size) gives map units
		// per world unit, which places the aircraft icon relative to the scaled map.
		minimapIslandsSize /= 2.0f * MiniMapIslandsRealHalfSize;
		Useful.ChangeTransformLocalPos (MiniMapIconAircraft.transform, Useful.ElemName.XY,
									  minimapIslandsSize * posWSaircraft.x,
									  minimapIslandsSize * posWSaircraft.z);
		Useful.ChangeTransformLocalEulers (MiniMapIconAircraft.transform, Useful.ElemName.Z, yaw);

		minimapIslandsSize = miniMapIconAircraftOriginalSize * sizeRatio;
		Useful.ChangeTransformLocalScale (MiniMapIconAircraft.transform, Useful.ElemName.XY, minimapIslandsSize, minimapIslandsSize);
		// The grid is scaled directly by the ratio, while the islands and icon use their captured
		// original scales.
		Useful.ChangeTransformLocalScale (MiniMapGrid.transform, Useful.ElemName.XY, sizeRatio, sizeRatio);
	}

	// used zPrime to calculate aspect ratio correction
	void CheckpointArrowUpdate ()
	{
		// Disable if no checkpoint
		if (checkpointPos == null) {
			if (ArrowCheckpoint.enabled) {
				ArrowCheckpoint.enabled = false;
			}
		}
		else {
			///// World position to NDC /////
			Vector3 pos = checkpointPos.position;
			pos = Camera.main.WorldToViewportPoint (pos);
			// Maps viewport 0..1 to -1..1 around the screen centre. zPrime is -1 when the
			// checkpoint is behind the camera and is used to mirror the direction.
			pos.x = pos.x * 2.0f - 1.0f;
			pos.y = pos.y * 2.0f - 1.0f;
			float zPrime = Mathf.Sign (pos.z);
			
			///// Check overflow /////
			float aspectRatio = (float)Screen.width / Screen.height;
			// Converts NDC into UI units using the first UIRoot's manual height, so a UIRoot must
			// exist.
			float resolutionHalfh = UIRoot.list [0].manualHeight * 0.5f;
			float resolutionHalfw = resolutionHalfh * aspectRatio;
			
			// New position
			float newX = pos.x * resolutionHalfw;
			float newY = pos.y * resolutionHalfh;
			
			// Sign correction for target extreme points (range: 1- > double values to 0 -> infinity)
			float t = newY < 0.1f && newY > -0.1f ? float.MaxValue : Mathf.Abs (newX / newY);
			
			// Check for overflow
			bool overflow = false;
			// The screen corner lies at slope aspectRatio, so a larger t means the direction meets
			// the left or right edge first.
			if (t > aspectRatio) {
				// ship is at resolutionHalfw (solving equation) or left/right for zPrime < 0
				float signX = Mathf.Sign (newX);
				// Behind the camera the arrow is always clamped. At 16:9 with manualHeight 720
				// (halfw 640, halfh 360), a target at (1280, 360) gives t about 3.56, so the arrow
				// sits at (640, 180).
				if (zPrime < 0.0f || signX * newX >= resolutionHalfw) {
					overflow = true;
					Useful.ChangeTransformLocalPos (ArrowCheckpoint.transform, Useful.ElemName.XY, signX * zPrime * resolutionHalfw, Mathf.Sign (newY) * zPrime * resolutionHalfw / t);
				}
			}
			else {
				// ship is at resolutionHalfh for zPrime > 0 or down/up (springs upwards) for zPrime < 0
				float signY = Mathf.Sign (newY);
				// Clamps to the top or bottom edge, with x = halfh × t keeping the slope.
				if (zPrime < 0.0f || signY * newY >= resolutionHalfh) {
					overflow = true;
					Useful.ChangeTransformLocalPos (ArrowCheckpoint.transform, Useful.ElemName.XY, Mathf.Sign (newX) * zPrime * resolutionHalfh * t, signY * zPrime * resolutionHalfh);
				}
			}
			
			// If not overflow, set normal position
			if (!overflow) {
				Useful.ChangeTransformLocalPos (ArrowCheckpoint.transform, Useful.ElemName.XY, newX, newY);
			}
			
			Vector3 eulers = ArrowCheckpoint.transform.localEulerAngles;
			// The angle is measured from screen up and signed by x so the arrow turns toward the
			// target. zPrime flips it when the target is behind.
			eulers.z = -Vector2.Angle (Vector2.up, new Vector2 (zPrime * newX, zPrime * newY)) * Mathf.Sign (zPrime * newX);
			ArrowCheckpoint.transform.localEulerAngles = eulers;

			if (!ArrowCheckpoint.enabled) {
				ArrowCheckpoint.enabled = true;
			}
		}
	}

	IEnumerator LightningStrike (float timeDisableEffect) {
		// Disable
		float flickerAnim = 0.0f;
		aircraft.SystemFailure = true;
		int numWidget;
		UIWidget[] widgets;
		// Indices 0 to 3 are shared by both control schemes, and touch controls add the joystick
		// thumbs and button labels at 4 to 8.
		if (Useful.UseTouchControls) {
			numWidget = 9;
			widgets = new UIWidget[9];
			widgets [4] = ThrottleJoystick.thumb.GetComponent<UIWidget> ();
			widgets [5] = RollPitchJoystick.thumb.GetComponent<UIWidget> ();
			widgets [6] = YawJoystick.thumb.GetComponent<UIWidget> ();
			widgets [7] = GearButtonLabel;
			widgets [8] = BrakesButtonLabel;
		}
		else {
			numWidget = 4;
			widgets = new UIWidget[4];
		}
		widgets [0] = SpeedDial;
		widgets [1] = MiniMapIslands;
		widgets [2] = MiniMapIconAircraft;
		widgets [3] = ArrowCheckpoint;
		float[] initialAlpha = new float[numWidget];
		// Original alphas are recorded so the widgets return to them after flickering.
		for (int i = numWidget - 1; i >= 0; --i) {
			initialAlpha[i] = widgets [i].alpha;
		}

		lightningTimeLeft = timeDisableEffect;
		while (lightningTimeLeft > 0.0f) {
			lightningTimeLeft -= Time.deltaTime;
			// Flicker runs ten times per second, and widgets are visible during the second half of
			// each cycle.
			flickerAnim = (flickerAnim + Time.deltaTime * 10.0f) % 1.0f;
			for (int i = numWidget - 1; i >= 0; --i) {
				widgets [i].alpha = flickerAnim > 0.5f ? initialAlpha[i] : 0.0f;
			}
			// Waits one frame, and OnLightningStrike may lengthen lightningTimeLeft during this
			// wait.
			yield return 0;
		}
		for (int i = numWidget - 1; i >= 0; --i) {
			widgets [i].alpha = initialAlpha[i];
		}
		// Restore
		aircraft.SystemFailure = false;
	}

	// Event handler
	void OnDisplayWarningMessage (AircraftSounds.WarnType warnType)
	{
		if (warnType == AircraftSounds.WarnType.PullUp) {
			WarningMessageLabel.text = "PULL UP!";
		}
		else if (warnType == AircraftSounds.WarnType.Warning) {
			WarningMessageLabel.text = "COLLISION WARNING!";
		}
		else if (warnType == AircraftSounds.WarnType.Stall) {
			WarningMessageLabel.text = "STALLING!";
		}
		else if (warnType == AircraftSounds.WarnType.SystemFailure) {
			WarningMessageLabel.text = "SYSTEM FAILURE!";
		}
		else if (warnType == AircraftSounds.WarnType.SystemRestored) {
			WarningMessageLabel.text = "SYSTEM RESTORED";
		}
		else if (warnType == AircraftSounds.WarnType.SpeedCritical) {
			WarningMessageLabel.text = "SPEED CRITICAL!\nAPPLY BRAKES!";
		}
		// Every call restarts the 1.1-second display, including a warnType with no matching text,
		// which then keeps the previous text.
		warningMessageTimer = 1.1f;
	}

	// Event handler
	void OnLightningStrike (float timeDisableEffect)
	{
		// A strike during the flicker extends it, so the alphas and the failure are restored once.
		if (lightningTimeLeft > 0.0f)
			lightningTimeLeft = timeDisableEffect;
		else
			StartCoroutine (LightningStrike (timeDisableEffect));
	}
}
