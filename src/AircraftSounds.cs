using UnityEngine;

/// <summary>
/// The aircraft's warning kinds, as the HUD reads them from AircraftController's warning events.
/// </summary>
public class AircraftSounds : MonoBehaviour
{
	public enum WarnType
	{
		PullUp,
		Warning,
		Stall,
		SystemFailure,
		SystemRestored,
		SpeedCritical,
	}
}
