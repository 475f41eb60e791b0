/*
 * Finds the first camera on the UI layer when the class is first used and caches it with its
 * orthographic extents in world units.
 */
using UnityEngine;

public static class CamUI {
    public static float HalfHeight, Height;
    public static float HalfWidth, Width;

    public static Camera Camera;

    static CamUI() {
        foreach (Camera camera in Camera.allCameras) {
            if (camera.gameObject.layer == LayerMask.NameToLayer("UI"))
            {
                CamUI.Camera = camera;
                HalfHeight = camera.orthographicSize;
                // Half height 5 on a 1920x1080 screen gives a half width of about 8.89.
                HalfWidth = HalfHeight * Screen.width / Screen.height;
                CamUI.Height = HalfHeight * 2;
                CamUI.Width = HalfWidth * 2;

                break;
            }
        }
    }
}
