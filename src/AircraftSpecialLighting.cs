/*
 * Darkens the aircraft's body material and a set of other materials while the aircraft is inside a
 * tunnel cave, and switches a spot light on or off there. Start caches the original colors and
 * shader values. Each frame inside a tunnel, Update scales them by one minus the tunnel's dim
 * factor. OnDestroy writes the originals back. Trigger enter and exit set or clear the current
 * tunnel and notify the event receivers. The tunnel's own methods decide the dim factor, the light
 * state and whether a trigger counts as entering or leaving.
 */
using UnityEngine;

public class AircraftSpecialLighting : MonoBehaviour {
	public Light SpotLight;
	public Renderer BodyAircraft;
	public Material[] OtherAircraftMaterials;
	public Useful.EventReceivers[] TunnelEventReceivers;
	[Range(0f, 0.5f)]
	public float ThresholdSpotLight = 0.3f;
	/// <summary>
	/// Stored in place of a shader property ID when the body material lacks that property, so every
	/// later read or write of it is skipped.
	/// </summary>
	private const int NotValidId = -99999999;

	
	/// <summary>
	/// Taken from sharedMaterial, so edits reach every renderer using that material; this is why
	/// OnDestroy restores the cached values.
	/// </summary>
	private Material bodyAircraftMat;
	private Color bodyAircraftInitialColor;
	private float bodyAircraftInitialBlend;
	private float bodyAircraftInitialFresnel;
	private Color[] otherAircraftMatInitialColors;

	private TunnelCave insideTunnelCave;		//!== null if the aircraft is inside a tunnel
	private int dimPointIndex;                  //point that identifies which bright/shadow goal to follow
	private int blendFactorId;
	private int fresnelPowerId;
	[HideInInspector]
	public float DebugTunnelLightFactor;
	
	private void Start() {
		bodyAircraftMat = BodyAircraft.sharedMaterial;
		bodyAircraftInitialColor = bodyAircraftMat.color;
		blendFactorId = Shader.PropertyToID("_BlendFactor");
		if (!bodyAircraftMat.HasProperty(blendFactorId)) blendFactorId = NotValidId; //if the shaders don't have the wanted properties, this is not run
		else bodyAircraftInitialBlend = bodyAircraftMat.GetFloat(blendFactorId);
		fresnelPowerId = Shader.PropertyToID("_FresnelPower");
		if (!bodyAircraftMat.HasProperty(fresnelPowerId)) fresnelPowerId = NotValidId; //if the shaders don't have the wanted properties, this is not run
		else bodyAircraftInitialFresnel = bodyAircraftMat.GetFloat(fresnelPowerId);
		
		// Initial colors are matched by index to OtherAircraftMaterials, which Update and
		// OnDestroy rely on.
		int n = OtherAircraftMaterials.Length;
		otherAircraftMatInitialColors = new Color[n];
		for (int i = n - 1; i >= 0; --i)
			otherAircraftMatInitialColors[i] = OtherAircraftMaterials[i].color;
	}
	
	void OnDestroy() {
		bodyAircraftMat.color = bodyAircraftInitialColor;
		if (blendFactorId != NotValidId) bodyAircraftMat.SetFloat(blendFactorId, bodyAircraftInitialBlend);
		if (fresnelPowerId != NotValidId) bodyAircraftMat.SetFloat(fresnelPowerId, bodyAircraftInitialFresnel);
		
		for (int i = OtherAircraftMaterials.Length - 1; i >= 0; --i)
			OtherAircraftMaterials[i].color = otherAircraftMatInitialColors[i];
	}
	
	void Update () {
		if (insideTunnelCave!= null) {
			// A tunnel dim factor of 0.25 gives a light factor of 0.75, so colors and blend are
			// multiplied by 0.75.
			float tunnelLightFactor = 1f - insideTunnelCave.ComputeDimFactor(this.transform.position, dimPointIndex);
			bodyAircraftMat.color = bodyAircraftInitialColor * tunnelLightFactor;
			if (blendFactorId != NotValidId) bodyAircraftMat.SetFloat(blendFactorId, bodyAircraftInitialBlend * tunnelLightFactor);
			// At light factor 0 the fresnel power is 5; at 1 it is the initial value. With an
			// initial value of 1 and a factor of 0.5 it becomes 3.
			if (fresnelPowerId != NotValidId) bodyAircraftMat.SetFloat(fresnelPowerId, Mathf.Lerp(5f, bodyAircraftInitialFresnel, tunnelLightFactor));//makes it more similar to a lambert
			for (int i = OtherAircraftMaterials.Length - 1; i >= 0; --i)
				OtherAircraftMaterials[i].color = otherAircraftMatInitialColors[i] * tunnelLightFactor;
			
			bool lightsAreOn = insideTunnelCave.ComputeTurnLightsOnOff(this.transform, dimPointIndex);
			
			// Writes enabled only when the state actually changes.
			if (SpotLight.enabled) {
				if (!lightsAreOn) SpotLight.enabled = false;
			}
			else if (lightsAreOn) SpotLight.enabled = true;
			
			DebugTunnelLightFactor = tunnelLightFactor;
		}
	}
	
	
	void OnTriggerEnter(Collider other) {
		TunnelCave tunnel = other.transform.parent.GetComponent<TunnelCave>();
		if (tunnel != null) {
			// Only a result of 0 lets this trigger be tested as a tunnel entry.
			int entranceOrExitPoint = tunnel.EnableDisableInterior(other, insideTunnelCave, true);
			if (entranceOrExitPoint == 0) {
				// CheckInside also fills dimPointIndex by ref. The identity check keeps the enter
				// event from being sent twice for the same tunnel.
				if (tunnel.CheckInside(other, this.transform, ref dimPointIndex) && insideTunnelCave != tunnel) {
					insideTunnelCave = tunnel;
					foreach (Useful.EventReceivers t in TunnelEventReceivers)
						t.SendMessage(true, gameObject);
				}
			}
		}
	}

	void OnTriggerExit(Collider other) {
		TunnelCave tunnel = other.transform.parent.GetComponent<TunnelCave>();
		if (tunnel != null) {
			int entranceOrExitPoint = tunnel.EnableDisableInterior(other, insideTunnelCave, false);
			if (entranceOrExitPoint == 0) {
				// Sends the exit event only if a tunnel was set. Update no longer drives the light
				// afterwards, so it is switched off here.
				if (tunnel.CheckOutside(other, this.transform) && insideTunnelCave != null) {
					insideTunnelCave = null;
					foreach (Useful.EventReceivers t in TunnelEventReceivers)
						t.SendMessage(false, gameObject);
					if (SpotLight.enabled) SpotLight.enabled = false;
				}
			}
		}
	}
}
