/*
 * Tracks an ordered chain of dimming point colliders along a tunnel and, for an object touching
 * one of them, tells whether it is inside, how dark it should be and whether its lights should be
 * on. Start numbers the points and hides the interior objects. Callers pass a point collider to
 * CheckInside or CheckOutside, which share ComputeRelativeLoc, and then feed the index they get
 * back into ComputeDimFactor and ComputeTurnLightsOnOff. The first and last points act as
 * entrances whose forward axis decides the side, and every middle point counts as inside.
 * EnableDisableInterior shows or hides the interiors when one of the EntrancesPOW colliders is
 * reported.
 */
using UnityEngine;

public class TunnelCave : MonoBehaviour
{
    [System.Serializable]
    public class DimmingPoint
    {
        public Collider Collider;
        public float DimFactor;
        [HideInInspector] public int Index; // value will be filled out at startup
        
        public Vector3 Position { get { return Collider.transform.position; } }
    }
    public DimmingPoint[] DimmingPoints;
    public Collider[] EntrancesPOW; //within POW distance
    public GameObject[] Interiors;
    /// <summary>
    /// Set in Start to the index of the last dimming point; the entrance checks below compare
    /// against it, so they depend on Start having run.
    /// </summary>
    int lastPointIndex;

	void Start()
	{
        // With four points this is 3, so points 0 and 3 are the entrances and 1 and 2 are interior
        // points.
        lastPointIndex = DimmingPoints.Length - 1;
        for (int i = 0; i <= lastPointIndex; i++)
            DimmingPoints[i].Index = i;
        foreach (GameObject go in Interiors)
            go.SetActive(false);
	}

    public bool CheckInside(Collider pointCollider, Transform objTransform, ref int pointIndex)
    {
        int relativeLoc;
        int res = ComputeRelativeLoc(pointCollider, objTransform, true, out relativeLoc);
        // A result of -1 means the collider belongs to another tunnel; pointIndex is then left as
        // the caller passed it.
        if (relativeLoc < 0) return false;
        pointIndex = res;
        return relativeLoc == 1 ? true : false;
    }
    public bool CheckOutside(Collider pointCollider, Transform objTransform)
    {
        int relativeLoc;
        ComputeRelativeLoc(pointCollider, objTransform, false, out relativeLoc);
        return relativeLoc == 0 ? true : false;
    }
    int ComputeRelativeLoc(Collider pointCollider, Transform objTransform, bool checkInside, out int relativeLoc)
    {
        int pointIndex = System.Array.FindIndex<DimmingPoint>(DimmingPoints, delegate(DimmingPoint dp) { return dp.Collider == pointCollider; });
        // FindIndex yields -1 for an unknown collider. For an entrance, the inside test uses the
        // object's facing direction and the outside test uses its offset from the point.
        if (pointIndex == 0 || pointIndex == lastPointIndex)
        {
            Vector3 dir = DimmingPoints[pointIndex].Collider.transform.forward;
            Vector3 pos = checkInside ? objTransform.forward : objTransform.position - DimmingPoints[pointIndex].Position;
            float dot = Vector3.Dot(dir, pos);
            // Inside is the positive side of the first point's forward axis and the negative side
            // of the last point's, so both entrances' axes must point the same way along the
            // tunnel; a dot product of exactly 0 counts as the other side.
            if ((dot > 0f && pointIndex == 0) || (dot < 0f && pointIndex == lastPointIndex))
                relativeLoc = 1;// cave POV
            else
                relativeLoc = 0;// other POV
        }
        else if (pointIndex > 0)
            relativeLoc = 1;// point in POW
        else
            relativeLoc = -1;// signal that pointCollider isn't in this tunnel
        return pointIndex;
    }
    /// <summary>
    /// Returns true only for middle points: an unknown collider (-1), the first point and the last
    /// point all give false.
    /// </summary>
    public bool CheckInsideOLD(Collider pointCollider, out int pointIndex)
    {
        pointIndex = System.Array.FindIndex<DimmingPoint>(DimmingPoints, delegate(DimmingPoint dp) { return dp.Collider == pointCollider; });
        return pointIndex <= 0 || pointIndex == lastPointIndex ? false : true;
    }

    public int EnableDisableInterior(Collider collider, TunnelCave insideTunnelCave, bool enable)
    {
        // Returns 0 when the collider is not one of this tunnel's entrances. Otherwise it returns
        // 1, even when nothing was toggled because the object is already inside this tunnel.
        Collider fov = System.Array.Find<Collider>(EntrancesPOW, delegate (Collider col) { return col == collider; });
        if (fov == null) return 0;
        //enable inside interior, not any interior for this tunnel, coz only one is visible at a time.
        //inside interior will be disabled when POW/POV fov no longer detects the fov's collider
        if (insideTunnelCave != this)
        {
            foreach (GameObject go in Interiors)
                go.SetActive(enable);
        }
        return 1;
    }

    public float ComputeDimFactor(Vector3 pos, int pointIndex)
    {
        if (pointIndex == 0 || pointIndex == lastPointIndex)
            return 0f; //no dimming at tunnel ends

        // Offsets from pos to the previous, current and next points; a negative dot product
        // between two of them means pos lies between those two points.
        Vector3 dirToPrev = DimmingPoints[pointIndex - 1].Position - pos;
        Vector3 dirToCurr = DimmingPoints[pointIndex].Position - pos;
        Vector3 dirToNext = DimmingPoints[pointIndex + 1].Position - pos;

        float compA = Vector3.Dot(dirToCurr, dirToPrev);
        float compB = Vector3.Dot(dirToCurr, dirToNext);

        int firstPoint, lastPoint;

        // Picks the segment around pos: between previous and current, between current and next, or
        // all three points when the side is ambiguous.
        if (compA < 0f)
        {
            if (compB > 0f)
            {
                firstPoint = pointIndex - 1;
                lastPoint = pointIndex;
            }
            else
            {
                firstPoint = pointIndex - 1;
                lastPoint = pointIndex + 1;
            }
        }
        else if (compB < 0f)
        {
            firstPoint = pointIndex;
            lastPoint = pointIndex + 1;
        }
        else
        {
            firstPoint = pointIndex - 1;
            lastPoint = pointIndex + 1;
        }
        
        float distInv, sumW, sumWD;
        sumW = sumWD = 0f;

        // Inverse-square weighted average of DimFactor, with weight 100000 / d². For factors 0 and
        // 1 at squared distances 1 and 4 the weights are 100000 and 25000, giving 25000 / 125000 =
        // 0.2.
        for (int i = firstPoint; i <= lastPoint; i++)
        {
            distInv = Vector3.SqrMagnitude(DimmingPoints[i].Position - pos);
            // Within about 0.03 units of a point, that point's factor is used directly, which
            // avoids a huge weight or a division by zero.
            if (distInv > 0.001f)
            {
                distInv = 100000f / distInv;
                sumWD += DimmingPoints[i].DimFactor * distInv;
                sumW += distInv;
            }
            else
            {
                sumWD = DimmingPoints[i].DimFactor;
                sumW = 1f;
                break;
            }
        }

        // The result is clamped to 0..1, and it falls back to 1 when no weight was added.
        return sumW > float.Epsilon ? Mathf.Clamp01(sumWD / sumW) : 1f;
    }

    /// <summary>
    /// Near the first entrance (index 0 or 1) lights are on when the object faces along the point's
    /// forward axis. Near the last (lastPointIndex - 1 or above) they are on when it faces against
    /// it, and deeper points always return true. The first test wins when both ranges overlap.
    /// </summary>
    public bool ComputeTurnLightsOnOff(Transform objTransform, int pointIndex)
    {
        Transform dpT = DimmingPoints[pointIndex].Collider.transform;
        if (pointIndex <= 1) return Vector3.Dot(objTransform.forward, dpT.forward) >= 0f ? true : false;
        if (pointIndex >= lastPointIndex - 1) return Vector3.Dot(objTransform.forward, dpT.forward) <= 0f ? true : false;
        return true;
    }

}
