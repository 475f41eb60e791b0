/*
 * Derives a rectangle in the object's local space from two corner markers: it starts at the
 * origin, runs Length along local forward and spans WidthOver2 to each side.
 */
using UnityEngine;

public class LandingArea : MonoBehaviour
{
	public Transform CornerFL;
	public Transform CornerBR;
	
	public float Length { get; private set; }
	public float WidthOver2 { get; private set; }
	public float ExtentSq { get; private set; }
	public Vector3 Center { get; private set; }

	// Use this for initialization
	void Start()
	{
		Length = CornerBR.localPosition.z;
		WidthOver2 = Mathf.Abs(CornerFL.localPosition.x-CornerBR.localPosition.x) * 0.5f;
		// Squared diagonal: Length 300 and width 40 give 90000 + 1600 = 91600.
		ExtentSq = Length*Length + (WidthOver2*WidthOver2*4f);
		Center = transform.position + transform.forward*Length*0.5f;
	}

	public void ShowHide(bool show)
	{
		MeshRenderer[] renderers = transform.GetComponentsInChildren<MeshRenderer>();
		foreach (MeshRenderer rend in renderers)
			rend.enabled = show;
	}
}
