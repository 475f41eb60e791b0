using UnityEngine;

/// <summary>
/// The HUD's on-screen stick, an NGUI-style control. Dragging it moves the thumb within its range and
/// sends the stick's value (each axis from -1 to 1) to eventReceiver under functionName; releasing it
/// centres the thumb and sends zero.
/// </summary>
public class AxJoystick : MonoBehaviour
{
	private const float ThumbRange = 60f;

	public GameObject eventReceiver;
	public string functionName;
	public Transform thumb;

	private Vector2 thumbPos;

	public void ResetThumbPos()
	{
		MoveThumb(Vector2.zero);
	}

	// NGUI: the stick is pressed or released.
	void OnPress(bool pressed)
	{
		if (!pressed)
			ResetThumbPos();
	}

	// NGUI: the stick is dragged by delta.
	void OnDrag(Vector2 delta)
	{
		MoveThumb(thumbPos + delta);
	}

	private void MoveThumb(Vector2 pos)
	{
		thumbPos = pos.magnitude > ThumbRange ? pos.normalized * ThumbRange : pos;
		thumb.localPosition = new Vector3(thumbPos.x, thumbPos.y, thumb.localPosition.z);
		if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			eventReceiver.SendMessage(functionName, thumbPos / ThumbRange, SendMessageOptions.DontRequireReceiver);
	}
}
