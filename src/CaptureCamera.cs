/*
 * Readies the scene for screenshots. Start turns off the optional lights and can force white
 * ambient light, C saves a PNG, and V restores the lights and the saved ambient color.
 */
using System;
using UnityEngine;


public class CaptureCamera : MonoBehaviour {
    public Light MainLight;
    public Light AuxLight;

    public bool WhiteAmbient;
    public String FileName = "CapturedImage";
    public int SizeMagnifier = 2;      // Screen.width and Screen.height will be multiplied by this value
    private Color ambient;

    private void Start() {
        if (MainLight != null) MainLight.enabled = false;
        if (AuxLight != null) AuxLight.enabled = false;

        ambient = RenderSettings.ambientLight;
        if (WhiteAmbient) RenderSettings.ambientLight = Color.white;


    }

    // Update is called once per frame
    private void Update() {
        if (Input.GetKeyDown(KeyCode.C)) {
            // With a magnifier of 2, a 1280x720 screen gives a 2560x1440 image. Each capture
            // reuses the same file name.
            Application.CaptureScreenshot(FileName + ".png", SizeMagnifier);
            Debug.Log("Screen Captured");
        }

        if (Input.GetKeyDown(KeyCode.V)) {
            if (MainLight != null) MainLight.enabled = true;
            if (AuxLight != null) AuxLight.enabled = true;
            if (WhiteAmbient) RenderSettings.ambientLight = ambient;
        }
    }
}
