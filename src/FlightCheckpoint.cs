using UnityEngine;

/// <summary>
/// A checkpoint of a FlightRoute. It waits hidden, is shown while it is the current one, then is passed
/// and hidden again.
/// </summary>
public class FlightCheckpoint : MonoBehaviour
{
	private enum State
	{
		Waiting,
		Current,
		Passed,
	}

	// Order of the checkpoint in its route.
	public int Id;

	private State state;

	/// <summary>
	/// With reset the checkpoint waits, sized to the radius; each later call steps it on.
	/// </summary>
	public void SetNextState(bool reset, float radius)
	{
		if (reset)
		{
			state = State.Waiting;
			transform.localScale = Vector3.one * radius;
		}
		else if (state != State.Passed)
		{
			state++;
		}

		foreach (Renderer rend in GetComponentsInChildren<Renderer>(true))
			rend.enabled = state == State.Current;
	}
}
