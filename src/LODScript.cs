/*
 * Swaps a high-detail object for an optional low-detail one each frame. High detail shows only
 * while the camera is within DistTransition of the nearest locator and on the front side of every
 * border plane. Activation changes only on the frame the choice flips.
 */
using UnityEngine;

public class LODScript : MonoBehaviour
{
	private static Color GizmoSphereColor = new Color(1f, 0.8f, 0.8f, 0.3f);
	private static Color GizmoBorderColor = new Color(1f, 0.8f, 0.9f, 1f);

	public GameObject ObjectHQ;
	public GameObject ObjectLQ;
	public Transform[] Locators;
	public Transform[] Borders;
	public float DistTransition = 1000;

	public bool EditorDisplaySpheres = true;

	private float distTransitionSq;

	// Use this for initialization
	void Start()
	{
		if (ObjectLQ != null)
			ObjectLQ.SetActive(false);
		distTransitionSq = DistTransition*DistTransition;
	}

	// Update is called once per frame
	void Update()
	{
		Vector3 camPos = Camera.main.transform.position;
		
		// -1 marks that no locator has been seen. With an empty Locators array it stays -1, below
		// any squared threshold, so only the borders decide.
		float minDistSq = -1;
		foreach (Transform locator in Locators)
		{
			float crtDistSq = (locator.position-camPos).sqrMagnitude;
			if ((minDistSq < 0) || (minDistSq > crtDistSq))
				minDistSq = crtDistSq;
		}
		
		bool showHQ = true;
		foreach (Transform border in Borders)
		{
			Vector3 toBorder = camPos - border.position;
			// Negative when the camera is behind the border along its forward axis.
			float dist = Vector3.Dot(border.forward, toBorder);
			if (dist < 0)
			{
				showHQ = false;				
				break;
			}
		}

		if ((minDistSq < distTransitionSq) && showHQ)
		{
			if (!ObjectHQ.activeSelf)
			{
				ObjectHQ.SetActive(true);
				if (ObjectLQ != null)
					ObjectLQ.SetActive(false);
			}
		}
		else
		{
			if (ObjectHQ.activeSelf)
			{
				ObjectHQ.SetActive(false);
				if (ObjectLQ != null)
					ObjectLQ.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Editor view: a sphere of radius DistTransition for each locator, and a line of length 2 ×
	/// DistTransition along each border's right axis.
	/// </summary>
	public void OnDrawGizmos()
	{
		if (!EditorDisplaySpheres || (Locators == null))
			return;

		Gizmos.color = GizmoSphereColor;
		foreach (Transform locator in Locators)
		{
			if (locator != null)
				Gizmos.DrawSphere(locator.position, DistTransition);
		}

		Gizmos.color = GizmoBorderColor;
		foreach (Transform border in Borders)
		{
			if (border != null)
			{
				Vector3 pos = border.position;
				Vector3 right = border.right;
				Gizmos.DrawLine(pos-right*DistTransition, pos+right*DistTransition);
			}
		}
	}
}
