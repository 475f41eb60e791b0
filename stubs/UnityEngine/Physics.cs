// Stand-in for the Unity engine (UnityEngine): colliders and physics queries. Raycast and CheckCapsule
// test enabled colliders' world-space bounding boxes; no collision or trigger message is sent by itself.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool isEnabled = true;
        public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
        public bool isTrigger;
        /// <summary>
        /// A plain collider has a zero-size box at its position here, unlike Unity, where bounds
        /// enclose the collider's shape, so Raycast and CheckCapsule see it only as that point.
        /// </summary>
        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
                    b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(corner, size)));
                }
                return b;
            }
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        static List<Collider> Colliders(int layerMask)
        {
            var found = new List<Collider>();
            foreach (Object o in Object.FindObjectsOfType(typeof(Collider)))
            {
                var c = (Collider)o;
                if (c.enabled && ((1 << c.gameObject.layer) & layerMask) != 0) found.Add(c);
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit { distance = Mathf.Infinity };
            Vector3 dir = direction.normalized;
            foreach (Collider c in Colliders(layerMask))
            {
                Bounds b = c.bounds;
                float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
                int hitAxis = -1;
                for (int a = 0; a < 3; a++)
                {
                    if (Mathf.Abs(dir[a]) < 1e-9f)
                    {
                        if (origin[a] < b.min[a] || origin[a] > b.max[a]) { tMin = float.PositiveInfinity; break; }
                        continue;
                    }
                    float t1 = (b.min[a] - origin[a]) / dir[a], t2 = (b.max[a] - origin[a]) / dir[a];
                    if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                    if (t1 > tMin) { tMin = t1; hitAxis = a; }
                    tMax = Mathf.Min(tMax, t2);
                }
                // A ray that starts inside a collider does not hit it.
                if (hitAxis < 0 || tMin < 0f || tMin > tMax || tMin > maxDistance || tMin >= hitInfo.distance) continue;
                var normal = Vector3.zero;
                normal[hitAxis] = dir[hitAxis] > 0f ? -1f : 1f;
                hitInfo = new RaycastHit { point = origin + dir * tMin, normal = normal, distance = tMin, collider = c };
            }
            return hitInfo.collider != null;
        }

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers)
        {
            foreach (Collider c in Colliders(layerMask))
            {
                // The distance from the segment to a box is convex along the segment.
                Bounds b = c.bounds;
                float lo = 0f, hi = 1f;
                for (int i = 0; i < 60; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (b.SqrDistance(Vector3.Lerp(start, end, m1)) < b.SqrDistance(Vector3.Lerp(start, end, m2))) hi = m2;
                    else lo = m1;
                }
                if (b.SqrDistance(Vector3.Lerp(start, end, lo)) <= radius * radius) return true;
            }
            return false;
        }
    }
}
