/*
 * Every UpdateInterval seconds, moves the object to the main camera's horizontal position once the
 * camera is farther than DistanceSnap on the xz plane, keeping the object's own height.
 * ResetPosition restores the position captured in Start.
 */
using UnityEngine;

public class WaterplaneFollow : MonoBehaviour
{
    public float DistanceSnap = 1000;
    public float UpdateInterval = 2;

    private Vector3 initialPosition;
    private float distanceSnapSq;
    private float timeUntilNextUpdate;

	void Start ()
    {
        initialPosition = transform.position;
        distanceSnapSq = DistanceSnap * DistanceSnap;
	}

    void Update ()
    {
        // timeUntilNextUpdate starts at 0, so the first check happens on the first frame.
        timeUntilNextUpdate -= Time.deltaTime;
        if (timeUntilNextUpdate <= 0)
        {
            Vector3 waterplanePos = transform.position;
            Vector3 cameraPos = Camera.main.transform.position;
            // Replacing the camera's height makes only horizontal distance count and keeps the
            // plane's height after a snap; squared distances avoid a square root.
            cameraPos.y = waterplanePos.y;
            if (Vector3.SqrMagnitude(cameraPos - waterplanePos) > distanceSnapSq)
            {
                transform.position = cameraPos;
            }
            timeUntilNextUpdate = UpdateInterval;
        }
	}

    public void ResetPosition()
    {
        transform.position = initialPosition;
    }
}
