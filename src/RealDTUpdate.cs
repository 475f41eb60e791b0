using UnityEngine;

/// <summary>
/// On the main camera: the real seconds since the last frame, unaffected by Time.timeScale, so menus
/// fade and count frames while the game is paused.
/// </summary>
public class RealDTUpdate : MonoBehaviour
{
	public float RealDT { get; private set; }

	private float lastRealTime;

	void Start()
	{
		lastRealTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		float now = Time.realtimeSinceStartup;
		RealDT = now - lastRealTime;
		lastRealTime = now;
	}
}
