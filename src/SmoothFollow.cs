/*
 * Positions a camera each frame before culling, orbiting a target at a fixed Distance and Height,
 * then aims it at the target. OnPreCull picks one placement mode: auto-rotation, tracking (a
 * second transform, or a look-ahead point when SmoothVersion is 3 or more), or plain follow (old
 * or new smoothing by SmoothVersion). After placement the camera looks at the target, records the
 * target's height for the next frame's vertical speed, and notifies each configured receiver.
 */
using System;
using UnityEngine;

public class SmoothFollow : MonoBehaviour {
    public Transform Target;
    public CamMoveNotify[] MoveNotify;

    public float Distance = 6f;
    public float Height = 0.8f;
    public float HeightMaxFallBehind = 20f; // degrees
    public float HeightMaxYSpeed = 300f;

    [Range(0.01f, 1f)]
    public float ForwardVectorsSlerp = 0.035f; // [0, 1]

    public int SmoothVersion = 2;

    [Range(0f, 1f)]
    public float HeightLerp = 0.18f; // [0, 1]
    [Range(0.01f, 1f)]
    public float RotationLerp = 0.035f; // [0, 1]

    public float AutoRotateAngularSpeed = 10f; // deg/s
    public float ChangeTrackingSpeed = 0.5f; // bias/s (bias from 0 to PI)

    public bool AutoRotateAroundTarget {
        // Turning auto-rotation off resets trackTransitionAnim to PI, so tracking blends in from
        // the current view instead of snapping.
        get { return autoRotate; }
        set {
            autoRotate = value;
            if (!value) {
                trackTransitionAnim = Mathf.PI;
            }
        }
    }
    // if not null then track it instead of target
    private Transform trackOther;
    private float trackTransitionAnim;
    private Vector3 pinnedDirection;

    private float prevTargetHeight;
    private bool autoRotate;

    private void Start() {}

    public void SetTrackOther(Transform trackOther) {
        this.trackOther = trackOther;
        trackTransitionAnim = Mathf.PI;
    }

    /// <summary>
    /// Placement runs first; the final LookAt sets transform.forward, which the next frame's follow
    /// and tracking code read as the camera-to-target direction.
    /// </summary>
    private void OnPreCull() {
        if (Target == null) {
            return;
        }

        if (!AutoRotateAroundTarget) {

            // Tracking returns false only when no other transform is tracked and SmoothVersion is
            // below 3.
            if (!ComputeTracking()) {

                if (SmoothVersion <= 1) {
                    ComputeFollowOLD();
                } else if (SmoothVersion >= 2) {
                    ComputeFollowNEW();
                }
            }

        } else {
            ComputeAutoRotate();
        }

        transform.LookAt(Target);

        // Must run after placement so that next frame's vertical speed compares against this
        // frame's height.
        prevTargetHeight = Target.position.y;

        // notify to other components
        foreach (var cmn in MoveNotify) {
            cmn.SendMessage(camera);
        }
    }

    /// <summary>
    /// Offsets height by vertical speed: rising 2 units in dt 0.01 is 200 units/s, factor 200/300 =
    /// 0.667, so height becomes 0.8 - 0.667*20 = -12.5.
    /// </summary>
    private void ComputeFollowNEW() {
        float dt = Time.deltaTime;
        // Zero dt is skipped because the speed below divides by dt.
        if (dt == 0f) {
            return;
        }

        var targetY = Target.position.y;
        // target is falling (-1) orheight below or being raised (+1)
        var adjustSign = targetY > prevTargetHeight ? +1 : -1;

        var fallingFactor =
            Mathf.InverseLerp(0f, HeightMaxYSpeed, (targetY - prevTargetHeight) * adjustSign / dt);

        var targetToCamVector = transform.forward.GetPlanarVector(true);
        var targetForwardVector = Target.forward.GetPlanarVector(true);

        // The Slerp factor scales with dt*60, so at 60 fps it turns the view by
        // ForwardVectorsSlerp of the remaining angle per frame.
        transform.position = Target.position
            + Vector3.up * (Height - fallingFactor * adjustSign * HeightMaxFallBehind)
            - Vector3.Slerp(targetToCamVector, targetForwardVector, ForwardVectorsSlerp * dt * 60f) * Distance;
    }

    private void ComputeFollowOLD() {
        float dt = Time.deltaTime;

        // Early Update Rotation
        float wantedRotationAngle = Target.eulerAngles.y;
        float wantedHeight = Target.position.y + Height;

        // Apply Movements
        float currentRotationAngle = transform.eulerAngles.y;
        float currentHeight = transform.position.y;

        // Version 0 uses a linear dt scale; version 1 uses 1-(1-lerp)^(dt*60), which gives 0.035
        // at 60 fps and 1-0.965^2 = 0.0688 at 30 fps, the same as two 60 fps steps.
        if (SmoothVersion == 0) {
            currentRotationAngle = Mathf.LerpAngle(
                currentRotationAngle, wantedRotationAngle, RotationLerp * dt * 60f);

            currentHeight = Mathf.Lerp(
                currentHeight, wantedHeight, HeightLerp * dt * 60f);

        } else {
            currentRotationAngle = Mathf.LerpAngle(
                currentRotationAngle, wantedRotationAngle, 1f - Mathf.Pow(1f - RotationLerp, dt * 60f));

            currentHeight = Mathf.Lerp(
                currentHeight, wantedHeight, 1f - Mathf.Pow(1f - HeightLerp, dt * 60f));
        }

        // Apply
        Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

        // The camera is placed Distance behind along the smoothed yaw, then its height is replaced
        // by the smoothed height.
        transform.position = Target.position;
        transform.position -= currentRotation * Vector3.forward * Distance;

        Vector3 tempPos = transform.position;
        tempPos.y = currentHeight;
        transform.position = tempPos;
    }

    // return true if tracking state
    private bool ComputeTracking() {
        float dt = Time.deltaTime;

        Vector3 trackTargetPos;
        float trackAhead;

        if (trackOther == null) {
            if (SmoothVersion >= 3) {
                var tForward = Target.forward;

                var targetForward = tForward.GetPlanarVector(true);
                // camera is behind even when target is front
                var opposideForward = transform.forward.GetPlanarVector(true);

                // track point visible from where is camera
                trackTargetPos = Target.position + Vector3.Slerp(
                    opposideForward, targetForward, ForwardVectorsSlerp * dt * 60f) * 1000;

                var targetY = Target.position.y;
                // target is falling (-1) orheight below or being raised (+1)
                var adjustSign = targetY > prevTargetHeight ? +1 : -1;

                var fallingFactor = dt > 0f
                    ? Mathf.InverseLerp(0f, HeightMaxYSpeed, (targetY - prevTargetHeight) * adjustSign / dt)
                    : 0f;

                // With Distance 6 and HeightMaxFallBehind 20, full falling speed tilts the aim by
                // atan(20/6), about 73 degrees, signed by rise or fall.
                trackAhead = Mathf.Rad2Deg * Mathf.Atan(HeightMaxFallBehind / Distance) * adjustSign * fallingFactor;
            } else {
                return false;
            }
        } else {
            trackTargetPos = trackOther.position;
            // maximum tilt to front (Use tilted autobackward alike others)
            trackAhead = -20;
        }

        var pivotForPlane = Target.position + Vector3.up * Height;

        var direction = trackTargetPos - pivotForPlane;

        var magnitude = direction.magnitude;

        // Within half of Distance the direction is unstable, so the position is left as it is, yet
        // true is still returned.
        if (magnitude > Distance * 0.5f) {

            var additionalHeight = magnitude * Mathf.Tan(trackAhead * Mathf.Deg2Rad);

            direction = (trackTargetPos + Vector3.up * additionalHeight) - pivotForPlane;

            direction.Normalize();

            if (trackTransitionAnim > 0f) {

                // trackTransitionAnim equals PI only on the first frame after a reset, so the
                // starting direction is captured once per transition.
                if (trackTransitionAnim == Mathf.PI) {
                    pinnedDirection = transform.forward;
                }

                // With ChangeTrackingSpeed 0.5 the value falls from PI to 0 in 2 seconds;
                // (cos+1)/2 eases the blend from 0 to 1.
                trackTransitionAnim = Mathf.Clamp(trackTransitionAnim - Mathf.PI * ChangeTrackingSpeed * dt,
                    0f, Mathf.PI);

                if (trackTransitionAnim > 0f) {
                    direction = Vector3.Slerp(pinnedDirection, direction, (Mathf.Cos(trackTransitionAnim) + 1f) / 2f);
                }
            }

            transform.position = pivotForPlane - direction * Distance;
        }

        return true;
    }

    private void ComputeAutoRotate() {
        var targetPos = Target.position;
        var camPos = transform.position;
        var distance = Vector3.Distance(camPos, targetPos);

        // Rotates the current view direction about world up and keeps the current camera-to-target
        // distance.
        transform.position = targetPos
            - (Quaternion.Euler(0, AutoRotateAngularSpeed * Useful.RealDT, 0) * transform.forward) * distance;
    }

    [Serializable]
    public struct CamMoveNotify {
        public GameObject Receiver;
        public string FunctionName;

        public void SendMessage(Camera camera) {
            // Entries without a receiver or a function name are skipped; DontRequireReceiver
            // avoids an error when no method matches.
            if (Receiver == null || string.IsNullOrEmpty(FunctionName)) {
                return;
            }

            Receiver.SendMessage(FunctionName, camera, SendMessageOptions.DontRequireReceiver);
        }
    }
}
