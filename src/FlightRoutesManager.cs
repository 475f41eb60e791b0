/*
 * Runs one flight route at a time. SelectRoute activates a route, orders its checkpoints and
 * returns start transforms. Update then, each frame, accumulates airborne time, horizontal
 * distance and mean speed, tests the aircraft against the current checkpoint, and detects a
 * landing or crash. crtCheckpoint is the shared state: an index while checkpoints remain,
 * FlagNoCheckpoints once none do, and FlagLanded after landing or crashing. Progress goes to
 * EventReceiver through the named SendMessage callbacks, and a Result is sent a few seconds after
 * the route ends; Update does nothing until ResetAircraft supplies an aircraft.
 */
using UnityEngine;
using System;

public class FlightRoutesManager : MonoBehaviour
{
	public const int FlagNoCheckpoints = -1;
	public const int FlagLanded = -2;
	/// <summary>
	/// Seconds between landing or crashing and the CallbackEnded message.
	/// </summary>
	private const float TimeRouteEnded = 4;

	public struct Result
	{
		public int IdxRoute;
		public string Crashed;
		public int TotalCheckpoints;
		public int CollectedCheckpoints;

		/// <summary>
		/// Only the checkpoint count is kept from the array; a null array counts as zero.
		/// </summary>
		public Result(int idxRoute, string crashed, FlightCheckpoint[] checkpoints, int collectedCheckpoints)
		{
			IdxRoute = idxRoute;
			Crashed = crashed;
			TotalCheckpoints = (checkpoints != null) ? checkpoints.Length : 0;
			CollectedCheckpoints = collectedCheckpoints;
		}

		/// <summary>
		/// Integer division rounds down: 7 of 10 checkpoints gives 21 / 10 = 2 stars, while a route
		/// without checkpoints always gives 3.
		/// </summary>
		public int GetNumStars()
		{
			if (TotalCheckpoints == 0)
				return 3;
			return 3*CollectedCheckpoints/TotalCheckpoints;
		}
	}

	public FlightRoute[] Routes;
	
	public GameObject EventReceiver;
	public string CallbackCheckpoint;
	public string CallbackLanded;
	public string CallbackEnded;
	public string CallbackAfterCrash;

	public AudioClip CheckpointClip;
	public AudioClip CheckpointMissedClip;
	public AudioClip LandedClip;

	public float CheckpointsRadius = 70;
	public float AudioClipsVolume = 0.5f;

	[HideInInspector]
	public int IdxCrtRoute;
	
	public int CrtCheckpoint
	{
		get { return crtCheckpoint; }
	}
	private int crtCheckpoint = FlagNoCheckpoints;

	/// <summary>
	/// The transform to steer toward: the pending checkpoint, else the landing area, else null when
	/// neither exists.
	/// </summary>
	public Transform CrtTrackingPosition
	{
		get
		{
			if (crtCheckpoint >= 0)
				return checkpoints[crtCheckpoint].transform;
			return (landingArea != null) ? landingArea.transform : null;
		}
	}

	public float TimeAirborne { get; private set; }
	public float DistTraveled { get; private set; }
	public float AverageSpeed { get; private set; }
	
	private AircraftController aircraft;

	private FlightRoute crtRoute;
	private FlightCheckpoint[] checkpoints;
	private LandingArea landingArea;

	private int crtCollectedCheckpoints;
	private float countdownRouteEnded;

	private float soundCooloffTime;

	/// <summary>
	/// Half length of the capsule laid through a checkpoint along its forward axis; ResetAircraft
	/// raises it to the aircraft's wingspan when that exceeds CheckpointsRadius.
	/// </summary>
	private float capsuleHalfDist = 70;
	
	private int numAverageDataPoints;
	private Vector3 prevAircraftPos;

	/// <summary>
	/// Indexed by TimeWeatherId in Start, with ids above 3 shifted down by one.
	/// </summary>
	private string[] m_weatherTypes = 
	{ string.Empty, "Sun", "Clear sky", "Rain", "Fog", "Clear sky", "Dawn", "Rain and lightning at sunset", "Sunset", "Fog and rain", "Sunny with clouds",
		"Wind", "Rain and lighting at night", "Rain and Lighting" };
	
	/// <summary>
	/// Indexed by route position in Start, so Start needs Routes.Length to be at most this array's
	/// 20 entries.
	/// </summary>
	private string[] m_extraText = 
	{ "In this session you will learn how to take off and land your Cessna plane.", 
		"This is your first solo flight. You will be entering a small cave today. Do not worry and keep a stable hand.",
		"You have to do a quick surveilance mission. Fly low and be careful when you land, there is no runway.",
		"Today you fly back to the city, have a nice flight.", "This flight route will take you through the city and then you will fly around the bridge.", 
		"You start off on the bridge, and you have to fly really close around the bridge. Have fun.",
		"During this flight route you will have to explore a really big cave. Manage your speed and be as stable as possible.", 
		"This route will have you land in the heart of the mountains, be prepared.", "It is a beautiful weather, so enjoy yourself",
		"You have to ascend to the top of the mountain, be careful on your ascending speed, stalling is very likely.",
		"Descend from the mountain to the runway at the base.", "This flight route will have you fly above the lake mountain lake, enjoy the view.",
		"The side wind will have a huge impact on the plane's trajectory. ", "Reduced vision cause of the rain, be careful.", 
		"Another cave exploration mission awaits!", "Fly to the top of the mountain and enter one of the biggest caves on the island.",
		"This route will fly you through the mountain tops. A lot of low altitude manuvers await you.",
		"You have to fly to the top of the highest mountain on the island, the ascend will be quite rough, plan your angle carefully.",
		"We had some weird reading on the seismograph, investigate the cave at the bottom of the mountain.", 
		"Final run! It's time to show the entire city your amazing flying skills." };

	void Start()
	{
		// A briefing equal to "Fly!", ignoring case, is replaced by the route's extra text; any
		// other briefing keeps its text and gets the extra text appended; both then get a weather
		// line.
		for (int idxRoute=0; idxRoute<Routes.Length; idxRoute++)
		{
			if (String.Compare(Routes[idxRoute].BriefingText, "Fly!", true)==0)
			{
				Routes[idxRoute].BriefingText = m_extraText[idxRoute];
				// Ids 0 to 3 index directly and larger ids read one entry lower, so id 5 reads
				// entry 4 and ids 3 and 4 both read entry 3; the 14 entries allow ids up to 14.
				Routes[idxRoute].BriefingText += "\n\nWeather type : " + 
					m_weatherTypes[Routes[idxRoute].TimeWeatherId>3?Routes[idxRoute].TimeWeatherId-1:Routes[idxRoute].TimeWeatherId];
			}
			else
			{
				Routes[idxRoute].BriefingText += "\n\n"+m_extraText[idxRoute];
				Routes[idxRoute].BriefingText += "\n\nWeather type : " + 
					m_weatherTypes[Routes[idxRoute].TimeWeatherId>3?Routes[idxRoute].TimeWeatherId-1:Routes[idxRoute].TimeWeatherId];
			}

			// Every route starts inactive; SelectRoute activates only the chosen one.
			Routes[idxRoute].gameObject.SetActive(false);
		}
	}

	public void ResetAircraft(AircraftController newAircraft)
	{
		aircraft = newAircraft;
		// A null aircraft is accepted and makes Update return at once.
		if (aircraft != null)
		{
			capsuleHalfDist = Mathf.Max(CheckpointsRadius, aircraft.WingSpan);
		}
	}

	public string GetRouteInfo(int idxRoute)
	{
		// A negative index asks for the active route's briefing, which is empty when no route is
		// active.
		if (idxRoute < 0)
		{
			if (crtRoute != null)
			{
				return crtRoute.BriefingText;
			}
			else
			{
				return string.Empty;
			}
		}
		return Routes[idxRoute].BriefingText;
	}

	public int GetCrtRouteTimeWeatherId()
	{
		if (crtRoute != null)
			return crtRoute.TimeWeatherId;
		// With no active route, the main menu uses route 0's weather; any other case gives -1.
		if (IdxCrtRoute == IdxMainMenuRoute)
			return Routes[0].TimeWeatherId;
		return -1;
	}

	public AudioClip GetCrtRouteMusicClip()
	{
		if (crtRoute != null)
			return crtRoute.MusicClip;
		return null;
	}

	public int GetCheckpointsRemaining()
	{
		// The negative flags report 0; before the first checkpoint is flown this is the full count.
		if ((crtCheckpoint < 0) || (checkpoints==null))
			return 0;
		// For example, 5 checkpoints with index 2 current gives 3.
		return checkpoints.Length-crtCheckpoint;
	}

	public static readonly int IdxFreeflightRoute	= 1000;
	public static readonly int IdxMainMenuRoute	= 2000;
	/// <summary>
	/// Free flight and main menu deactivate any active route and clear checkpoint tracking, then
	/// borrow a route only for its start transforms without activating it: route 0 for the menu, a
	/// random one for free flight. A non-negative index activates that route; a negative index
	/// restarts the current one, reusing its checkpoints. The result is start then camera start,
	/// where start falls back to this transform and the camera entry may be null.
	/// </summary>
	public Transform[] SelectRoute(int idxRoute)
	{
		FlightRoute startRoute;
		if ((idxRoute == IdxFreeflightRoute)
		 || (idxRoute == IdxMainMenuRoute))
		{
			if (crtRoute != null)
			{
				crtRoute.gameObject.SetActive(false);
				crtRoute = null;
			}
			landingArea = null;
			crtCheckpoint = FlightRoutesManager.FlagNoCheckpoints;
			
			if (idxRoute == IdxMainMenuRoute)
			{
				idxRoute = 0;
			}
			else
			{
				idxRoute = UnityEngine.Random.Range(0, Routes.Length);
			}
			startRoute = Routes[idxRoute];
		}
		else
		{
			if (idxRoute >= 0)
			{
				if (crtRoute != null)
				{
					crtRoute.gameObject.SetActive(false);
				}
				IdxCrtRoute = idxRoute;
				crtRoute = Routes[idxRoute];
				crtRoute.gameObject.SetActive(true);
				landingArea = crtRoute.GetComponentInChildren<LandingArea>();
				checkpoints = crtRoute.GetComponentsInChildren<FlightCheckpoint>();
			}

			// Every checkpoint first gets SetNextState(true, CheckpointsRadius), then the array is
			// ordered by ascending Id so that index order is flight order, and only checkpoint 0
			// gets SetNextState(false, 0). The landing area stays hidden until GoToNextCheckpoint
			// shows it.
			if (checkpoints.Length > 0)
			{
				for (int i=0; i<checkpoints.Length; i++)
					checkpoints[i].SetNextState(true, CheckpointsRadius);

				Array.Sort<FlightCheckpoint>(checkpoints, delegate(FlightCheckpoint fc1, FlightCheckpoint fc2) { return (fc1.Id < fc2.Id) ? -1 : 1; });

				checkpoints[0].SetNextState(false, 0);
				crtCheckpoint = 0;
				landingArea.ShowHide(false);
			}
			else
			{
				crtCheckpoint = FlightRoutesManager.FlagNoCheckpoints;
			}

			idxRoute = IdxCrtRoute;
			startRoute = crtRoute;
		}

		// Statistics and the collected count restart with every selection, free flight included.
		crtCollectedCheckpoints = 0;
		TimeAirborne = 0;

		DistTraveled = 0;
		AverageSpeed = 0;
		numAverageDataPoints = 0;

		Transform[] retPos = new Transform[2];
		retPos[0] = startRoute.transform.FindChild("Start");
		if (retPos[0] == null)
		{
			retPos[0] = transform;
			// The index prints with two digits, so 7 appears as "07".
			Debug.LogWarning("Start location not found for route "+idxRoute.ToString("00"));
		}

		retPos[1] = startRoute.transform.FindChild("CamPosStart");
		return retPos;
	}

	void Update()
	{
		if (aircraft == null)
			return;

		Vector3 crtAircraftPos = aircraft.transform.position;
		// Statistics grow only while airborne, but prevAircraftPos is updated every frame, so
		// ground movement never enters the next airborne delta.
		if (aircraft.IsAirborne)
		{
			TimeAirborne += Time.deltaTime;

			Vector3 deltaPos = crtAircraftPos - prevAircraftPos;
			// Height change is dropped, so a straight vertical climb adds no distance.
			deltaPos.y = 0;
			DistTraveled += deltaPos.magnitude;

			// Running mean: after speeds 10 and 20 it is 10, then 10 + (20 - 10) / 2 = 15.
			AverageSpeed += (aircraft.ForwardSpeed - AverageSpeed) / (++numAverageDataPoints);
		}
		prevAircraftPos = crtAircraftPos;

		if (crtCheckpoint >= 0)
		{
			FlightCheckpoint crtCheckpt = checkpoints[crtCheckpoint];
			Vector3 checkptPos = crtCheckpt.transform.position;
			Vector3 checkptFwd = crtCheckpt.transform.forward;

			Vector3 dirToCheckpt = checkptPos - crtAircraftPos;
			// Signed distance along the checkpoint's forward axis: positive while the aircraft is
			// still before the checkpoint plane, negative once it is past.
			float distToCheckpt = Vector3.Dot(checkptFwd, dirToCheckpt);
			// Within CheckpointsRadius of the plane, the capsule centred on the checkpoint along
			// its forward axis is tested against the aircraft's layer only, and a hit collects the
			// checkpoint.
			if (distToCheckpt < CheckpointsRadius)
			{
				if (Physics.CheckCapsule(checkptPos + checkptFwd * capsuleHalfDist,
					checkptPos - checkptFwd * capsuleHalfDist, CheckpointsRadius, 1 << aircraft.gameObject.layer))
				{
					crtCollectedCheckpoints++;
					GoToNextCheckpoint();
					if ((EventReceiver != null) && !string.IsNullOrEmpty(CallbackCheckpoint))
						EventReceiver.SendMessage(CallbackCheckpoint, true, SendMessageOptions.DontRequireReceiver);
					if (CheckpointClip != null)
						AudioSource.PlayClipAtPoint(CheckpointClip, Vector3.zero, AudioClipsVolume * Useful.SoundMasterVolume);
				}
				else if (distToCheckpt < -CheckpointsRadius)
				{
					// No overlap while more than CheckpointsRadius past the plane, such as -71
					// with radius 70, counts as a miss: the route advances without raising the
					// collected count.
					GoToNextCheckpoint();
					if ((EventReceiver != null) && !string.IsNullOrEmpty(CallbackCheckpoint))
						EventReceiver.SendMessage(CallbackCheckpoint, false, SendMessageOptions.DontRequireReceiver);
					if ((CheckpointMissedClip != null) && (soundCooloffTime <= 0))
					{
						AudioSource.PlayClipAtPoint(CheckpointMissedClip, Vector3.zero, AudioClipsVolume * Useful.SoundMasterVolume);
						// Limits the missed sound to one per half second; the timer runs down at
						// the end of Update.
						soundCooloffTime = 0.5f;
					}
				}
			}
		}
		
		// After landing or crashing, Update only counts down. The callback fires on the one frame
		// the countdown crosses zero, and the countdown stays at or below zero afterwards.
		if (crtCheckpoint == FlightRoutesManager.FlagLanded)
		{
			if (countdownRouteEnded > 0)
			{
				countdownRouteEnded -= Time.deltaTime;
				if ((countdownRouteEnded <= 0) && (EventReceiver != null) && !string.IsNullOrEmpty(CallbackEnded))
				{
					// A non-null Crashed value travels in the Result, so a crash also ends with
					// CallbackEnded.
					Result results = new Result(IdxCrtRoute, aircraft.Crashed, checkpoints, crtCollectedCheckpoints);
					EventReceiver.SendMessage(CallbackEnded, results, SendMessageOptions.DontRequireReceiver);
				}
			}
			
		}
		else if (aircraft.Crashed != null)
		{
			// A crash reuses FlagLanded, so the same countdown and end report follow.
			crtCheckpoint = FlagLanded;
			countdownRouteEnded = TimeRouteEnded;
			if ((EventReceiver != null) && !string.IsNullOrEmpty(CallbackAfterCrash))
				EventReceiver.SendMessage(CallbackAfterCrash, SendMessageOptions.DontRequireReceiver);
		}
		else if ((crtCheckpoint != 0)
			  && aircraft.GearDown
			  && (aircraft.GroundDist < 1.5f)
			  && (aircraft.ForwardSpeed < 0.5f)
		      && (landingArea != null))
		{
			// Landing is tested only once the first checkpoint is passed or missed, or on a route
			// with none, and only with gear down, under 1.5 above ground and almost stopped.
			Vector3 landCenter = landingArea.Center;
			// Flattening to the area's height makes both following tests horizontal.
			crtAircraftPos.y = landCenter.y;

			Vector3 landToAircraft = crtAircraftPos - landCenter;
			// A cheap test against the area's squared diagonal comes first. The exact test follows
			// in the area's local space, where x must lie within half the width to either side and
			// z between 0 and Length.
			if (landToAircraft.sqrMagnitude < landingArea.ExtentSq)
			{
				landToAircraft = landingArea.transform.InverseTransformPoint(crtAircraftPos);
				if ((landToAircraft.x > -landingArea.WidthOver2) && (landToAircraft.x < landingArea.WidthOver2)
				 && (landToAircraft.z > 0) && (landToAircraft.z < landingArea.Length))
				{
					crtCheckpoint = FlagLanded;
					countdownRouteEnded = TimeRouteEnded;

					if ((EventReceiver != null) && !string.IsNullOrEmpty(CallbackLanded))
						EventReceiver.SendMessage(CallbackLanded, true, SendMessageOptions.DontRequireReceiver);
					if (LandedClip != null)
						AudioSource.PlayClipAtPoint(LandedClip, Vector3.zero, AudioClipsVolume * Useful.SoundMasterVolume);
				}
			}
		}

		if (soundCooloffTime > 0)
			soundCooloffTime -= Time.deltaTime;
	}

	/// <summary>
	/// Closes the current checkpoint and makes the next one current, or sets FlagNoCheckpoints
	/// after the last; it indexes checkpoints directly, so crtCheckpoint must be a valid index when
	/// it is called.
	/// </summary>
	private void GoToNextCheckpoint()
	{
		checkpoints[crtCheckpoint].SetNextState(false, 0);

		crtCheckpoint++;
		if (crtCheckpoint < checkpoints.Length)
		{
			checkpoints[crtCheckpoint].SetNextState(false, 0);
		}
		else
		{
			crtCheckpoint = FlagNoCheckpoints;
		}

		// The landing area is revealed as soon as the first checkpoint is passed or missed, also
		// when it is the only one.
		if ((crtCheckpoint == 1) || (crtCheckpoint == FlagNoCheckpoints))
			landingArea.ShowHide(true);
	}
}
