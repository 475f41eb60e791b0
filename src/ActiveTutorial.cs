/*
 * Steps a tutorial through an ordered list of message boxes. A box is shown when its enter
 * conditions hold, and the sequence moves on when its exit conditions hold. UpdateSequence is
 * called with elapsed time and an aircraft, adds to wait timers and asks EvaluateConditions. That
 * method reads the button press and checkpoint stored by ReceiveBoxButtonPress and
 * ReceiveCheckpointChange, plus aircraft values. Reset hides all boxes and rewinds to the first
 * one, and an index of -1 means the sequence is over or empty.
 */
using UnityEngine;

[System.Serializable]
public class ActiveTutorial {

	public bool IsOn { get; set; }

	public TutorialBox[] SequenceBoxes;
	/// <summary>
	/// crtBoxIdx is -1 when no box remains, and checkpoint holds the last value passed to
	/// ReceiveCheckpointChange.
	/// </summary>
	int crtBoxIdx, checkpoint;
	bool crtBoxOn = false;
	/// <summary>
	/// Seconds spent on the current box before it shows and while it shows; TimeWait conditions
	/// read these in milliseconds.
	/// </summary>
	float timeWaitEnter, timeWaitExit;
	GameObject lastButtonPressed;

	public int CurrentBoxIdx { get { return crtBoxIdx; } }

	/// <summary>
	/// Gives dest new TutorialBox objects and new condition arrays, so resizing dest's arrays
	/// leaves the source alone, while MessageBox objects stay shared.
	/// </summary>
	public void CopySettingsTo(ActiveTutorial dest) {

		System.Array.Resize(ref dest.SequenceBoxes, SequenceBoxes.Length);
		for (int i = (SequenceBoxes.Length - 1); i >= 0; i--) {

			TutorialBox srcTut = SequenceBoxes[i];
			TutorialBox destTut = new TutorialBox();
			destTut.MessageBox = srcTut.MessageBox;
			destTut.EnterConditions = new Condition[srcTut.EnterConditions.Length];
			destTut.ExitConditions = new Condition[srcTut.ExitConditions.Length];

			for (int j = (srcTut.EnterConditions.Length - 1); j >= 0; j--) {
				destTut.EnterConditions[j] = srcTut.EnterConditions[j];
			}
			for (int j = (srcTut.ExitConditions.Length - 1); j >= 0; j--) {
				destTut.ExitConditions[j] = srcTut.ExitConditions[j];
			}

			dest.SequenceBoxes[i] = destTut;

		}
	}


	#region Public
	public void Reset() {

		// With no boxes, index -1 makes UpdateSequence return at once.
		if (SequenceBoxes.Length > 0) {
			crtBoxIdx = 0;
			crtBoxOn = false;
			timeWaitEnter = 0;
			timeWaitExit = 0;
			checkpoint = 0;

			foreach (var box in SequenceBoxes) {
				box.MessageBox.SetActive(false);
			}
		} else {
			crtBoxIdx = -1;
		}

		// The stored press is cleared only here, so it keeps counting for Button conditions until
		// the next press or Reset.
		lastButtonPressed = null;

	}

	public void ReceiveBoxButtonPress(GameObject buttonPressed) {
		lastButtonPressed = buttonPressed;
	}

	public void SetCrtBox(int boxIdx) {

		// Hides the box being replaced and restarts both wait timers so the new box's conditions
		// start fresh.
		if (boxIdx >= SequenceBoxes.Length)
			return;
		if (crtBoxIdx >= 0)
			SequenceBoxes[crtBoxIdx].MessageBox.SetActive(false);
		crtBoxIdx = boxIdx;
		crtBoxOn = false;
		timeWaitEnter = 0;
		timeWaitExit = 0;
	}

	public void ReceiveCheckpointChange(int newCheckpoint) {
		checkpoint = newCheckpoint;
	}

	public void UpdateSequence(float dt, AircraftController aircraft) {

		if (!IsOn || crtBoxIdx < 0)
			return;

		TutorialBox crtTut = SequenceBoxes[crtBoxIdx];

		// While the box is hidden, it shows when its enter conditions hold; otherwise, if its exit
		// conditions already hold, it is skipped without ever showing.
		if (crtBoxOn == false) {

			timeWaitEnter += dt;

			if (EvaluateConditions(crtTut, true, aircraft) == true) {
				crtBoxOn = true;
				crtTut.MessageBox.SetActive(true);
				timeWaitExit = 0;
			} else if (EvaluateConditions(crtTut, false, aircraft) == true) {
				// Moves to the next box, or sets -1 after the last one to end the sequence.
				crtBoxIdx = (crtBoxIdx < (SequenceBoxes.Length - 1)) ? crtBoxIdx + 1 : -1;
				timeWaitEnter = 0;
			}
		} else {
			timeWaitExit += dt;

			if (EvaluateConditions(crtTut, false, aircraft) == true) {
				crtBoxOn = false;
				crtTut.MessageBox.SetActive(false);
				crtBoxIdx = (crtBoxIdx < (SequenceBoxes.Length - 1)) ? crtBoxIdx + 1 : -1;
				timeWaitExit = 0;
				timeWaitEnter = 0;
			}
		}
	}
	#endregion

	#region Private
	/// <summary>
	/// Combines conditions left to right with no precedence, joining each result to the running
	/// value through the previous condition's ToNext. For example, A Or B And C gives (A || B)
	/// &amp;&amp; C. An empty array gives true, so a box with no enter conditions shows on the
	/// first update.
	/// </summary>
	bool EvaluateConditions(TutorialBox box, bool enter, AircraftController aircraft) {

		float waitTime;
		Condition[] cond;

		if (enter == true) {
			waitTime = timeWaitEnter;
			cond = box.EnterConditions;
		} else {
			waitTime = timeWaitExit;
			cond = box.ExitConditions;
		}

		bool retVal = true;
		OperatorType nextOp = OperatorType.And;
		foreach (var c in cond) {

			bool result = false;

			switch (c.Type) {
				case ConditionType.Button:
					// Holds only when the last pressed object is a direct child of this box's
					// MessageBox.
					result = (lastButtonPressed != null) && (lastButtonPressed.transform.parent == box.MessageBox.transform);
					break;
				case ConditionType.Checkpoint_idx:
					result = c.Evaluate(checkpoint);
					break;
				case ConditionType.TimeWait_ms:
					// Truncates to whole milliseconds, so 1.2509 seconds becomes 1250.
					result = c.Evaluate((int)(waitTime * 1000));
					break;
				case ConditionType.Throttle_percent:
					result = c.Evaluate((int)(aircraft.Throttle * 100));
					break;
				case ConditionType.Speed_kmh:
					// Multiplies by 3.6 and truncates, so a speed of 50 becomes 180.
					result = c.Evaluate((int)(aircraft.ForwardSpeed * 3.6f));
					break;
				case ConditionType.Gear_0_1:
					result = c.Evaluate(aircraft.GearDown ? 1 : 0);
					break;
				case ConditionType.GndDist_m:
					result = c.Evaluate((int)(aircraft.GroundDist));
					break;
				case ConditionType.Airbrakes_0_1:
					result = c.Evaluate(aircraft.AirBrakes ? 1 : 0);
					break;
			}

			if (nextOp == OperatorType.Or) {
				retVal = retVal || result;
			} else {
				retVal = retVal && result;
			}
			nextOp = c.ToNext;

		}

		return retVal;
	}
	#endregion


	public enum ConditionType {
		Button,
		Checkpoint_idx,
		TimeWait_ms,
		Throttle_percent,
		Speed_kmh,
		Gear_0_1,
		GndDist_m,
		Airbrakes_0_1,
	}

	public enum ComparisonType {
		Smaller = -2,
		SmallerEqual = -1,
		Equal = 0,
		BiggerEqual = 1,
		Bigger = 2,
	}

	public enum OperatorType {
		And,
		Or,
	}

	[System.Serializable]
	public struct Condition {

		public ConditionType Type;
		public ComparisonType Comp;
		public int Value;

		public OperatorType ToNext;

		public bool Evaluate(int valCompare) {

			if (Comp == ComparisonType.Smaller)
				return (valCompare < Value);
			if (Comp == ComparisonType.SmallerEqual)
				return (valCompare <= Value);
			if (Comp == ComparisonType.Equal)
				return (valCompare == Value);
			if (Comp == ComparisonType.BiggerEqual)
				return (valCompare >= Value);
			if (Comp == ComparisonType.Bigger)
				return (valCompare > Value);

			// A Comp value outside the five named ones makes every comparison false.
			return false;
		}
	}

	[System.Serializable]
	public class TutorialBox {

		public GameObject MessageBox;
		public Condition[] EnterConditions;
		public Condition[] ExitConditions;
	}

}
