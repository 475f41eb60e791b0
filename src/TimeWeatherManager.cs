/*
 * Drives the sky, fog, lighting, water and weather of a scene from a list of serializable Preset
 * snapshots. ApplyPreset(int, Vector3) picks a preset by id, or a random one, stores it as the
 * current preset and pushes it into the lights, water material, sky-dome meshes, particle systems,
 * wind transform and looping sounds; ModifyPreset does the reverse and reads the live scene back
 * into a Preset. Reset rebuilds the procedural sky-dome and layered fog meshes from the Dome and
 * Fog fields. OnCameraMove keeps the dome, clouds, rain and snow around the camera, and Update
 * uses the current preset to find fresh lightning particles, play thunder and restore the light
 * after each flash.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TimeWeatherManager : MonoBehaviour
{
    private const float MaxDomeRadius = 16000.0f; // should larger than Camera farclip
    private const float MaxDomeHeight = 12000.0f;
    private static readonly Color WaterLightningSpecular = new Color(0.61f, 0.71f, 0.9f);
    private const float WaterLightningShininess = 0.9f;
    /// <summary>
    /// Wind magnitude that maps to full wind volume in SetWindForceTransform; larger magnitudes are
    /// still stored in the transform, but the volume clamps at 1.
    /// </summary>
    public const float MaxWindMagnitude = 9f;
    public float DomeBottomRadius = MaxDomeRadius;
    public float DomeTopRadius = MaxDomeHeight;
    public float DomeHeight = MaxDomeHeight;
    /// <summary>
    /// Height of the top fog ring above the dome base; ConstructSkyDomeFog also uses it to find the
    /// dome radius and colour at that height.
    /// </summary>
    public float DomeFogHeight = 2000.0f;
    /// <summary>
    /// How far the bottom fog ring sits inside DomeBottomRadius for the outermost layer; inner
    /// layers use a shrinking share of it in Reset.
    /// </summary>
    public float DomeFogWidth = 4000.0f;
    public int DomeSegmentsPerSide = 6;
    public bool DomeRoundedCap = true;
    public Color DomeTopCenterColor = Color.blue;
    public Color DomeCylTopColor = Color.blue;
    public Color DomeCylBottomColor = Color.cyan;
    /// <summary>
    /// Curve exponent for spreading fog alpha over the layers: 1 is linear, above 1 keeps the near
    /// layers closer to the Close alphas.
    /// </summary>
    [Range(0.1f, 2f)] public float FogExp = 1.0f;
    [Range(0f, 1f)] public float FogAlphaTopClose = 0.5f;
    [Range(0f, 1f)] public float FogAlphaTopFar = 1.0f;
    [Range(0f, 1f)] public float FogAlphaBottomClose = 0.1f;
    [Range(0f, 1f)] public float FogAlphaBottomFar = 0.5f;
    /// <summary>
    /// The rain emitter is placed RainRefTime seconds ahead of the camera's velocity and
    /// RainRefTime * RainRefSpeed above it; with 1 and 100 that is one second of travel ahead and
    /// 100 units up.
    /// </summary>
    public float RainRefTime = 1.0f;
    public float RainRefSpeed = 100.0f;
    [Range(0f, 1f)] public float RainSoundVolume = 0.2f;
    public float SnowRefTime = 2.0f;
    public float SnowRefSpeed = 15.0f;
    /// <summary>
    /// Stored presets searched by UniqueId in ApplyPreset(int, Vector3); a missing id falls back to
    /// a random entry.
    /// </summary>
    [HideInInspector] public List<Preset> TimeWeatherPresets;
    public MeshFilter SkyDome;
    public MeshFilter[] SkyDomeFogs;
    public Light MainLight;
    public Light AuxLight;
    public MeshRenderer Water;
    public MeshRenderer ShadowOnWater;
    public ParticleSystem[] Clouds;
    public ParticleSystem Rain;
    public ParticleSystem RainSheets;
    public AudioClip RainSoundClip;
    public ParticleSystem Snow;
    public ParticleSystem Lightning;
    public ThunderSound[] ThunderSounds;
    public LightningStrike LightningStrike;
    public Transform WindForce;
    public AudioClip WindSoundClip;
    [Range(0f, 1f)] public float WindMaxSoundVolume = 0.25f;
    /// <summary>
    /// Reused buffer for reading lightning particles in Update; it is replaced by a larger array
    /// whenever the system holds more particles than it can take.
    /// </summary>
    private ParticleSystem.Particle[] particlesLightning = new ParticleSystem.Particle[16];
    // get/set
    public bool IsRaining { get { return crtPreset != null ? crtPreset.Rain > 0f : false; } }
    public bool IsLightning { get { return crtPreset != null ? crtPreset.Lightning > 0f : false; } }
    /// <summary>
    /// Set only by ApplyPreset(int, Vector3); ApplyPreset(Preset, bool) does not change it, so
    /// Update and the flash restore keep using the last preset chosen by id.
    /// </summary>
    private Preset crtPreset;

    /// <summary>
    /// Seconds left of a lightning flash, counted down with Useful.RealDT in Update; reaching zero
    /// restores the main light and water from crtPreset.
    /// </summary>
    private float flashLightningTimer;
    /// <summary>
    /// Seconds before Update may trigger thunder again from lightning particles; it is counted down
    /// only while the current preset has lightning.
    /// </summary>
    private float coolOffTimerThunder;
    /// <summary>
    /// Set through OnInsideStructure; it suppresses the flash lighting and moves rain and snow
    /// emitters high above the camera.
    /// </summary>
    private bool insideStructure;
    /// <summary>
    /// Fog values used for the last rebuild; Update compares them with the live fields in the
    /// editor to rebuild the fog layers after inspector edits.
    /// </summary>
    private float lastFogExp, lastFogAlphaTopClose, lastFogAlphaTopFar, lastFogAlphaBottomClose, lastFogAlphaBottomFar;
    /// <summary>
    /// Full snapshot of sky, fog, light, water, weather and wind settings, filled by ModifyPreset
    /// and applied by ApplyPreset.
    /// </summary>
    [Serializable]
    public class Preset
    {
        /// <summary>
        /// Key matched by ApplyPreset(int, Vector3); nothing in this class checks that ids are
        /// distinct, and Find returns the first match.
        /// </summary>
        public int UniqueId;
        public string Description;
        // skydome, skydomefogs
        public Texture SkyDomeTexture;
        public float DomeBottomRadius;
        public float DomeTopRadius;
        public float DomeHeight;
        public float DomeFogHeight;
        public float DomeFogWidth;
        public int DomeSegmentsPerSide;
        public bool DomeRoundedCap;
        public Color DomeTopCenterColor;
        public Color DomeCylTopColor;
        public Color DomeCylBottomColor;
        public float FogExp;
        public float FogAlphaTopClose;
        public float FogAlphaTopFar;
        public float FogAlphaBottomClose;
        public float FogAlphaBottomFar;
        // light
        public Vector3 MainLightDir;
        public Color MainLightColor;
        public float MainLightIntensity;
        public float MainLightShadow;
        public Vector3 AuxLightDir;
        public Color AuxLightColor;
        public float AuxLightIntensity;
        public Color AmbientLightColor;
        // water
        public Color WaterMainColor;
        public Color WaterSpecColor;
        public float WaterShininess;
        // rain, snow, lightning
        public int Clouds;
        public float Rain;  // >0: enabled, >0.5: with rain sheets
        /// <summary>
        /// Greater than zero turns snow on; ModifyPreset stores the snow emission rate here, or -1
        /// when snow is off.
        /// </summary>
        public float Snow;
        /// <summary>
        /// Greater than zero turns lightning on; ModifyPreset stores 1 or -1.
        /// </summary>
        public float Lightning;
        // wind
        public Vector3 WindForceVector;

        // constructor for a dummy clear preset
        public Preset()
        {
        }
        /// <summary>
        /// Sets only the id and description; every other field keeps its default until ModifyPreset
        /// fills it.
        /// </summary>
        public Preset(int uniqueId, string decription)
        {
            UniqueId = uniqueId;
            Description = decription;
        }
    };

    /// <summary>
    /// Rebuilds the dome mesh when skyDome is set and every fog layer when either flag is set, then
    /// records the fog values so Update stops detecting a change.
    /// </summary>
    private void Reset(bool skyDome, bool skyDomeFogs)
    {
        // Four sides of DomeSegmentsPerSide segments each; the default 6 gives 24 segments around
        // the dome.
        int numSegments = DomeSegmentsPerSide * 4;
        if (skyDome)
            ConstructSkyDome(numSegments);
        if (skyDome || skyDomeFogs)
        {
            int n = SkyDomeFogs.Length;
            for (int i = 0; i < n; ++i)
            {
                // Layer i uses t = i/n, so layer 0 is the widest and n never reaches t = 1; with 4
                // layers and FogExp 1, layer 2 has t = 0.5, width 2000 from the default 4000, top
                // alpha 0.75 and bottom alpha 0.3.
                float t = (float)i / n;
                float t_exp = Mathf.Pow(t, FogExp);
                ConstructSkyDomeFog(numSegments, SkyDomeFogs[i].mesh,
                    DomeFogWidth * (1f - t),
                    Mathf.Lerp(FogAlphaTopClose, FogAlphaTopFar, t_exp),
                    Mathf.Lerp(FogAlphaBottomClose, FogAlphaBottomFar, t_exp));
            }
            lastFogExp = FogExp; lastFogAlphaTopClose = FogAlphaTopClose; lastFogAlphaTopFar = FogAlphaTopFar; lastFogAlphaBottomClose = FogAlphaBottomClose; lastFogAlphaBottomFar = FogAlphaBottomFar;
        }
    }
    /// <summary>
    /// Moves the manager under the camera in X and Z while keeping its height, then places the
    /// active clouds, rain and snow and rescales the dome for the camera height.
    /// </summary>
    public void OnCameraMove(Camera camera)
    {
        Vector3 camPos = camera.transform.position;
        Vector3 pos0 = transform.position;
        Vector3 posNew = new Vector3(camPos.x, pos0.y, camPos.z);
        transform.position = posNew;
        // clouds reposition by camera's velocity
        if (crtPreset != null)
        {
            if (crtPreset.Clouds >= 0)  // cloud reposition & effect
            {
                // Displacement per second times 10, so the clouds lead the camera by ten seconds
                // of travel: moving 5 units in 0.02 s gives 250 units/s and a 2500-unit offset. A
                // zero deltaTime gives no offset.
                Vector3 camVel = Time.deltaTime > 0f ? ((posNew - pos0) * (1f / Time.deltaTime) * 10f) : Vector3.zero;
                float speed = camVel.magnitude;
                // Caps the lead at DomeBottomRadius, keeping the direction but shortening the
                // length, so fast moves cannot push the clouds past the dome edge.
                if (speed > DomeBottomRadius)
                    camVel *= (DomeBottomRadius / speed);
                ParticleSystem pSys = Clouds[crtPreset.Clouds];
                // Keeps the cloud system at its own height and only shifts it in X and Z.
                posNew.y = pSys.transform.position.y;
                pSys.transform.position = posNew + camVel;
            }
            if (crtPreset.Rain > 0f)  // rain effect
            {
                // Inside a structure the rain is parked 2000 units above the camera instead of
                // ahead of it.
                Rain.transform.position = insideStructure ? camPos + 2000f * Vector3.up :
                    camPos + RainRefTime * (camera.velocity + RainRefSpeed * Vector3.up);
            }
            if (crtPreset.Snow > 0f)  // snow effect
            {
                Snow.transform.position = insideStructure ? camPos + 2000f * Vector3.up :
                    camPos + SnowRefTime * (camera.velocity + SnowRefSpeed * Vector3.up);
            }
        }
        // skydome setting: if cam goes up/down, scale down/up
        Transform trans = SkyDome.transform.parent;
        // Half the dome height is added to the camera height, and the result is clamped between
        // DomeHeight and MaxDomeHeight, so the scale never drops below 1.
        float h = Mathf.Clamp(camPos.y + DomeHeight * 0.5f, DomeHeight, MaxDomeHeight);
        // Example: DomeHeight 6000 with the camera at y = 6000 gives h = 9000 and scale 1.5. With
        // DomeBottomRadius 8000 the second limit caps the scale at 2, so the scaled radius stays
        // within MaxDomeRadius.
        float scale = Mathf.Min(h / DomeHeight, MaxDomeRadius / DomeBottomRadius);
        trans.localScale = Vector3.one * scale;
    }
    /// <summary>
    /// Copies the live state into the preset: dome and fog fields, both lights, ambient colour,
    /// water material values, which weather systems are active and the wind vector. ApplyPreset
    /// reads these fields back.
    /// </summary>
    public void ModifyPreset(Preset preset)
    {
        // skydome, skydomefogs
        preset.SkyDomeTexture = SkyDome.renderer.sharedMaterial.mainTexture;
        preset.DomeBottomRadius = DomeBottomRadius;
        preset.DomeTopRadius = DomeTopRadius;
        preset.DomeHeight = DomeHeight;
        preset.DomeFogHeight = DomeFogHeight;
        preset.DomeFogWidth = DomeFogWidth;
        preset.DomeSegmentsPerSide = DomeSegmentsPerSide;
        preset.DomeRoundedCap = DomeRoundedCap;
        preset.DomeTopCenterColor = DomeTopCenterColor;
        preset.DomeCylTopColor = DomeCylTopColor;
        preset.DomeCylBottomColor = DomeCylBottomColor;
        preset.FogExp = FogExp;
        preset.FogAlphaTopClose = FogAlphaTopClose;
        preset.FogAlphaTopFar = FogAlphaTopFar;
        preset.FogAlphaBottomClose = FogAlphaBottomClose;
        preset.FogAlphaBottomFar = FogAlphaBottomFar;
        // light
        preset.MainLightDir = MainLight.transform.forward;
        preset.MainLightColor = MainLight.color;
        preset.MainLightIntensity = MainLight.intensity;
        preset.MainLightShadow = MainLight.shadowStrength;
        preset.AuxLightDir = AuxLight.transform.forward;
        preset.AuxLightColor = AuxLight.color;
        preset.AuxLightIntensity = AuxLight.intensity;
        preset.AmbientLightColor = RenderSettings.ambientLight;
        // water
        preset.WaterMainColor = Water.sharedMaterial.GetColor("_Color");
        preset.WaterSpecColor = Water.sharedMaterial.GetColor("_SpecColor");
        preset.WaterShininess = Water.sharedMaterial.GetFloat("_Shininess");
        // rain, snow, lightning
        preset.Clouds = -1; // if no active Clouds
        for (int i = 0; i < Clouds.Length; ++i)
            if (Clouds[i].gameObject.activeSelf)
            {
                preset.Clouds = i;
                break;
            }
        // Encodes -1 for rain off, 0.5 for rain without sheets and 1 for rain with sheets,
        // matching the 0.5 threshold in ApplyPreset.
        preset.Rain = Rain.gameObject.activeSelf ? (RainSheets.gameObject.activeSelf ? 1f : 0.5f) : -1f;
        preset.Snow = Snow.gameObject.activeSelf ? Snow.emissionRate : -1f;
        preset.Lightning = Lightning.gameObject.activeSelf ? 1 : -1;
        // wind
        preset.WindForceVector = GetWindForceVector();
    }
    /// <summary>
    /// Pushes a preset into the scene. Only with inGame are the dome and fog meshes rebuilt and the
    /// rain and wind sounds started, changed or removed; otherwise only fields, materials, lights
    /// and particle objects change.
    /// </summary>
    public void ApplyPreset(Preset preset, bool inGame = false)
    {
        // skydome, skydomefogs
        SkyDome.renderer.sharedMaterial.mainTexture = preset.SkyDomeTexture;
        // Only the first fog layer's material is given the sky texture here.
        SkyDomeFogs[0].renderer.sharedMaterial.mainTexture = preset.SkyDomeTexture;
        DomeBottomRadius = preset.DomeBottomRadius;
        DomeTopRadius = preset.DomeTopRadius;
        DomeHeight = preset.DomeHeight;
        DomeFogHeight = preset.DomeFogHeight;
        DomeFogWidth = preset.DomeFogWidth;
        DomeSegmentsPerSide = preset.DomeSegmentsPerSide;
        DomeRoundedCap = preset.DomeRoundedCap;
        DomeTopCenterColor = preset.DomeTopCenterColor;
        DomeCylTopColor = preset.DomeCylTopColor;
        DomeCylBottomColor = preset.DomeCylBottomColor;
        FogExp = preset.FogExp;
        FogAlphaTopClose = preset.FogAlphaTopClose;
        FogAlphaTopFar = preset.FogAlphaTopFar;
        FogAlphaBottomClose = preset.FogAlphaBottomClose;
        FogAlphaBottomFar = preset.FogAlphaBottomFar;
        // The mesh rebuild must come after all dome and fog fields are copied, because Reset reads
        // them.
        if (inGame)
            Reset(true,true);
        // light
        MainLight.transform.forward = preset.MainLightDir;
        MainLight.color = preset.MainLightColor;
        MainLight.intensity = preset.MainLightIntensity;
        MainLight.shadowStrength = preset.MainLightShadow;
        AuxLight.transform.forward = preset.AuxLightDir;
        AuxLight.color = preset.AuxLightColor;
        AuxLight.intensity = preset.AuxLightIntensity;
        RenderSettings.ambientLight = preset.AmbientLightColor;
        // water
        Water.sharedMaterial.SetColor("_Color", preset.WaterMainColor);
        Water.sharedMaterial.SetColor("_SpecColor", preset.WaterSpecColor);
        Water.sharedMaterial.SetFloat("_Shininess", preset.WaterShininess);
        // Shadow intensity on the water follows the main light's shadow strength.
        ShadowOnWater.sharedMaterial.SetFloat("_ShadowIntens", preset.MainLightShadow);
        // rain, snow, lightning
        for (int i = 0; i < Clouds.Length; ++i)
        {
            ParticleSystem pSys = Clouds[i];
            if (preset.Clouds == i)
            {
                if (!pSys.gameObject.activeSelf)
                    pSys.gameObject.SetActive(true);
                // Advancing the system by half its duration before Play makes it appear already
                // under way instead of starting empty.
                pSys.Simulate(pSys.duration * 0.5f, true, true);
                pSys.Play(true);
            }
            else if (pSys.gameObject.activeSelf)
            {
                pSys.Clear(true);
                pSys.Stop(true);
                pSys.gameObject.SetActive(false);
            }
        }
        // One pass each for rain, snow and lightning, where any value above zero turns the system
        // on.
        for (int i = 0; i < 3; ++i)
        {
            float ratio;
            ParticleSystem pSys;
            if (i == 0) { pSys = Rain; ratio = preset.Rain; }
            else if (i == 1) { pSys = Snow; ratio = preset.Snow; }
            else { pSys = Lightning; ratio = preset.Lightning; }
            if (ratio > 0f) // active
            {
                if (!pSys.gameObject.activeSelf)
                    pSys.gameObject.SetActive(true);
                // Only the rain's ratio decides the sheets.
                if (pSys == Rain && ratio > 0.5f)// above 0.5, both sheets and rain are active; otherwise, only the rain
                {
                    if (!RainSheets.gameObject.activeSelf)
                        RainSheets.gameObject.SetActive(true);
                }
                else if (pSys == Rain && RainSheets.gameObject.activeSelf)
                    RainSheets.gameObject.SetActive(false);
                pSys.Simulate(pSys.duration * 0.5f, true, true);
                pSys.Play(true); // continue
                // Adds a looping rain sound only if no source for the rain clip is found, so
                // repeated applies do not stack sources.
                if (inGame && pSys == Rain &&
                    Useful.FindSoundSourceByClip(RainSoundClip) == null)
                    Useful.AddSoundEffect(gameObject, RainSoundClip, true,
                        RainSoundVolume, 1.0f).Play();
            }
            else if (pSys.gameObject.activeSelf)
            {
                pSys.Clear(true);
                pSys.Stop(true);
                pSys.gameObject.SetActive(false);
                if (inGame && pSys == Rain)
                    Useful.RemoveSoundSource(null, RainSoundClip);
            }
        }
        // wind
        float volume = SetWindForceTransform(preset.WindForceVector);
        if (inGame)
        {
            if (volume > 0f)
            {
                AudioSource source = Useful.FindSoundSourceByClip(WindSoundClip);
                if (source == null)
                    Useful.AddSoundEffect(gameObject, WindSoundClip, true,
                        volume * WindMaxSoundVolume, 1.0f).Play();
                else
                    Useful.ChangeSoundSourceVolumeSelf(source, volume * WindMaxSoundVolume);
            }
            else
                Useful.RemoveSoundSource(null, WindSoundClip);
        }
    }
    /// <summary>
    /// Sets crtPreset from the id or a random stored preset, centres the manager on the camera in X
    /// and Z, applies it in game mode and clears the inside-structure state.
    /// </summary>
    public void ApplyPreset(int uniqueId, Vector3 cameraPos)
    {
        // find the preset. if no preset found, randomly pick one
        crtPreset = TimeWeatherPresets.Find(p => p.UniqueId == uniqueId);
        if (crtPreset == null)
            crtPreset = TimeWeatherPresets[UnityEngine.Random.Range(0, TimeWeatherPresets.Count)];
        // set time weather position to camera position
        Useful.ChangeTransformPos(transform, Useful.ElemName.XZ, cameraPos.x, cameraPos.z);

        ApplyPreset(crtPreset,true);
        // Runs after crtPreset is set because OnInsideStructure reads it, and restores full rain
        // volume and lightning for an outdoor camera.
        OnInsideStructure(false); // ensure inside a house is off
    }
    /// <summary>
    /// Reads the wind back from the transform: forward gives the direction and local Z scale minus
    /// 1 gives the magnitude, the inverse of SetWindForceTransform.
    /// </summary>
    public Vector3 GetWindForceVector()
    {
        return WindForce.transform.forward * (WindForce.transform.localScale.z - 1f);
    }
    /// <summary>
    /// Stores the magnitude as local Z scale plus 1, so zero wind leaves scale 1, and turns the
    /// transform to face the wind. Returns magnitude / MaxWindMagnitude clamped to 0..1, e.g. 4.5
    /// gives 0.5.
    /// </summary>
    private float SetWindForceTransform(Vector3 windForceVector)
    {
        float mag = windForceVector.magnitude;
        Useful.ChangeTransformLocalScale(WindForce.transform, Useful.ElemName.Z, mag + 1f);
        // LookRotation is skipped for a zero vector, which leaves the previous rotation.
        if (mag > 0f)
        {
            WindForce.transform.rotation = Quaternion.LookRotation(windForceVector);
            return Mathf.InverseLerp(0.0f, MaxWindMagnitude, mag);
        }
        else
            return 0f;
    }
    /// <summary>
    /// Plays thunder at the strike quad with distance 0, which selects the nearest distance band,
    /// and blocks particle-driven thunder in Update for 0.5 s.
    /// </summary>
    public void OnLightningStrike(float timeDisableEffect)
    {
        PlayThunderEffect(LightningStrike.Quad.transform.position, 0f);
        coolOffTimerThunder = 0.5f;
    }
    /// <summary>
    /// Inside, the rain sound drops to 10% of RainSoundVolume and the lightning strike is
    /// suspended; outside, both return. Reads crtPreset, so a preset must be set first.
    /// </summary>
    public void OnInsideStructure(bool inside)
    {
        insideStructure = inside;
        if (crtPreset.Rain > 0f)
            Useful.ChangeSoundSourceVolumeSelf(RainSoundClip, RainSoundVolume * (inside ? 0.1f : 1f));
        if (crtPreset.Lightning > 0f)
            LightningStrike.Suspended = inside;
    }
    // Update is called once per frame
    private void Update()
    {
        // update the domefog/skydome parameters if changed from inspector
        // repeated 'is game editor' checks cost very little CPU
        if (Application.isEditor)
            if(lastFogExp != FogExp || lastFogAlphaTopClose != FogAlphaTopClose || lastFogAlphaTopFar != FogAlphaTopFar || lastFogAlphaBottomClose != FogAlphaBottomClose || lastFogAlphaBottomFar != FogAlphaBottomFar)
                Reset(false, true);
        // flash lightning & light reset-restore
        if (crtPreset == null)
            return;
        // During a flash the main light flickers to a random intensity each frame unless inside;
        // when the timer runs out, the main light, water specular values and shadow on water go
        // back to the current preset.
        if (flashLightningTimer > 0f)
        {
            flashLightningTimer -= Useful.RealDT;
            if (flashLightningTimer <= 0f) // reset
            {
                MainLight.transform.forward = crtPreset.MainLightDir;
                MainLight.color = crtPreset.MainLightColor;
                MainLight.intensity = crtPreset.MainLightIntensity;
                MainLight.shadowStrength = crtPreset.MainLightShadow;
                Water.sharedMaterial.SetColor("_SpecColor", crtPreset.WaterSpecColor);
                Water.sharedMaterial.SetFloat("_Shininess", crtPreset.WaterShininess);
                ShadowOnWater.sharedMaterial.SetFloat("_ShadowIntens", crtPreset.MainLightShadow);
            }
            else if (!insideStructure)
                MainLight.intensity = UnityEngine.Random.Range(1.2f, 2.0f);
        }
        // Thunder from lightning particles: once the cool-off has run out, picks the closest
        // particle born within the last frame and plays thunder for it, then waits 0.2 s.
        if (crtPreset.Lightning > 0f)   // lightning value && not cooling off
        {
            if (coolOffTimerThunder <= 0f) // full thunder is allowed now
            {
                int numParticles = Lightning.particleCount;
                if (particlesLightning.Length < numParticles)
                    particlesLightning = new ParticleSystem.Particle[numParticles];
                // search for the closest lightning strike that is first created
                float sqrDist = float.MaxValue;
                Vector3 localPos = Vector3.zero;
                numParticles = Lightning.GetParticles(particlesLightning);
                for (int p = 0; p < numParticles; ++p)
                {
                    ParticleSystem.Particle pl = particlesLightning[p];
                    // Age of the particle, taken as start lifetime minus remaining lifetime; older
                    // particles have already been handled or missed.
                    float t = pl.startLifetime - pl.lifetime;
                    if (t > Time.deltaTime) continue; // we only want to see lightning max 1 frame old

                    // Distance is measured from the manager's position, which OnCameraMove keeps
                    // under the camera in X and Z.
                    float sqrMagnitude = (pl.position - transform.position).sqrMagnitude;
                    if (sqrDist > sqrMagnitude) {sqrDist = sqrMagnitude; localPos = pl.position;}
                }
                // sqrDist stays at MaxValue when no particle is new enough, and then nothing is
                // played.
                if (sqrDist < float.MaxValue)
                {
                    PlayThunderEffect(localPos, Mathf.Sqrt(sqrDist));
                    coolOffTimerThunder = 0.2f;
                }
            }
            else
                coolOffTimerThunder -= Time.deltaTime;
        }
    }
    /// <summary>
    /// Picks a thunder sound, spawns a child object with a Thunder component to play it, and,
    /// unless inside a structure, starts a 0.4 s lightning flash on the main light and water.
    /// </summary>
    private void PlayThunderEffect(Vector3 pos, float distance)
    {
        // select the one with the least # plays
        Vector3 lightningVec = pos - transform.position;
        // Dot of the camera's right axis with the direction to the strike: above 0.8 gives side 1,
        // below -0.8 gives -1, else 0.
        float sideVal = Vector3.Dot(Camera.main.transform.right, lightningVec.normalized); // positive means right
        int sideIdx = sideVal > 0.8f ? 1 : sideVal < -0.8f ? -1 : 0;
        // Example: distance 2500 gives band 1, and the 0 passed by OnLightningStrike gives band 0.
        int distIdx = distance < 1000f ? 0 : distance < 3000f ? 1 : 2; // under 1000, 1000-3000, 3000 and above
        int minNumPlays = int.MaxValue; ThunderSound thunderSound = null;
        // The first entry is always taken; after that, entries whose Dist is above the band are
        // skipped, and among the rest the one with the fewest plays wins, with later entries
        // winning ties.
        foreach (ThunderSound t in ThunderSounds)
        {
            if (thunderSound != null && distIdx < t.Dist)
                continue;
            if (minNumPlays < t.NumPlays)
                continue;
            thunderSound = t;
            minNumPlays = t.NumPlays;
        }
        if (thunderSound != null)
        {
            // Counting plays steers later picks towards sounds used less often.
            thunderSound.NumPlays++;
            GameObject thunderObj = new GameObject("Thunder");
            thunderObj.transform.parent = transform;
            Thunder thunder = thunderObj.AddComponent<Thunder>();
            thunder.SetSound(thunderSound, distIdx, sideIdx);
        }
        if (!insideStructure)
        {
            // light adjustment (once after found the closest lightning only)
            MainLight.transform.forward = -lightningVec.normalized;
            MainLight.color = Color.white;
            MainLight.intensity = 2.0f;
            MainLight.shadowStrength = 1.0f;
            // Update counts this down and restores the preset light and water when it expires.
            flashLightningTimer = 0.4f;
            // water
            Water.sharedMaterial.SetColor("_SpecColor", WaterLightningSpecular);
            Water.sharedMaterial.SetFloat("_Shininess", WaterLightningShininess);
            ShadowOnWater.sharedMaterial.SetFloat("_ShadowIntens", 1.0f);
        }
    }
    // construct the skydome and skydomefogs

    private void ConstructSkyDome(int domeSegments)
    {
        // top is a triangle fan, followed by one ring of quads down to the bottom rim
        int nSideRings = 2;
        // Apex, a top rim of domeSegments shared vertices, and a bottom ring with
        // DomeSegmentsPerSide + 1 per side; with 24 segments that is 1 + 24 + 28 = 53 vertices.
        int numVerts = 1 + domeSegments + (nSideRings - 1) * (domeSegments + 4);
        Vector3[] verticesDome = new Vector3[numVerts];
        Vector2[] uvDome = new Vector2[numVerts];
        Color[] colorsDome = new Color[numVerts];
        // Three indices per fan triangle plus six per side quad: 24 segments give 72 + 144 = 216.
        int numTriangles = domeSegments * (3 + (nSideRings - 1) * 6);
        int[] indicesDome = new int[numTriangles];
        // first vertex is the apex of our dome
        verticesDome[0] = new Vector3(0, DomeHeight, 0);
        uvDome[0] = new Vector2(0.5f, 0.5f);
        colorsDome[0] = DomeTopCenterColor;
        int sv = 1;
        // UV step along one edge of the top square: each side spans 0.5, so with 6 segments per
        // side the step is about 0.083.
        float uvMidTopToSide = 0.5f / DomeSegmentsPerSide;
        float uvTopEdge = 0.25f;
        Quaternion rotResult = Quaternion.Euler(0, 360 / domeSegments, 0);
        Vector3 endRimCenter = new Vector3(0, DomeHeight, 0);
        // Start direction at 45 degrees between +X and +Z, so the rounded rim starts on a corner
        // like the square rim does.
        Vector3 endRimUnit = new Vector3(1f, 0, 1);
        endRimUnit.Normalize();
        Vector3 endRimUnitOrg = endRimUnit;
        endRimUnit *= DomeTopRadius; // for rounded cap
        float offRadius = DomeTopRadius;
        float offHeight = DomeHeight;
        // Flat-cap step along a square edge of length 2 * DomeTopRadius.
        float vEx = offRadius * 2f / DomeSegmentsPerSide;
        for (int i = 0; i < DomeSegmentsPerSide; i++)
        {
            int si = sv + i;
            // positive X
            verticesDome[si] = DomeRoundedCap ? endRimCenter + endRimUnit : new Vector3(offRadius, offHeight, offRadius - vEx * i);
            uvDome[si] = new Vector2(uvTopEdge + 0.5f, uvTopEdge + 0.5f - uvMidTopToSide * i);
            colorsDome[si] = DomeCylTopColor;
            si += DomeSegmentsPerSide;
            // negative Z
            verticesDome[si] = DomeRoundedCap ? endRimCenter + new Vector3(endRimUnit.z, endRimUnit.y, -endRimUnit.x) : new Vector3(offRadius - vEx * i, offHeight, -offRadius);
            uvDome[si] = new Vector2(uvTopEdge + 0.5f - uvMidTopToSide * i, uvTopEdge);
            colorsDome[si] = DomeCylTopColor;
            si += DomeSegmentsPerSide;
            // negative X
            verticesDome[si] = DomeRoundedCap ? endRimCenter - endRimUnit : new Vector3(-offRadius, offHeight, -offRadius + vEx * i);
            uvDome[si] = new Vector2(uvTopEdge, uvTopEdge + uvMidTopToSide * i);
            colorsDome[si] = DomeCylTopColor;
            si += DomeSegmentsPerSide;
            // positive Z
            verticesDome[si] = DomeRoundedCap ? endRimCenter + new Vector3(-endRimUnit.z, endRimUnit.y, endRimUnit.x) : new Vector3(-offRadius + vEx * i, offHeight, offRadius);
            uvDome[si] = new Vector2(uvTopEdge + uvMidTopToSide * i, uvTopEdge + 0.5f);
            colorsDome[si] = DomeCylTopColor;
            // rotate middle points in circle so we get a cylinder mantle
            endRimUnit = rotResult * endRimUnit;
        }
        sv += domeSegments;
        // middle rings
        endRimCenter = new Vector3(0, 0, 0);
        // The bottom ring is a circle of DomeBottomRadius at height 0, starting from the same
        // corner direction.
        endRimUnit = endRimUnitOrg * DomeBottomRadius;
        for (int i = 0; i <= DomeSegmentsPerSide; i++)
        {
            if (i == DomeSegmentsPerSide)
            {
                // recalc variables to get rings that connect dome cylinder with skydome mantle
                endRimUnit = new Vector3(endRimUnitOrg.z, endRimUnitOrg.y, -endRimUnitOrg.x);
                endRimUnit *= DomeBottomRadius;
            }
            // positive X
            int si = sv + i;
            verticesDome[si] = endRimCenter + endRimUnit;
            uvDome[si] = new Vector2(uvTopEdge + 0.5f + uvTopEdge, uvTopEdge + 0.5f - uvMidTopToSide * i);
            colorsDome[si] = DomeCylBottomColor;
            si += DomeSegmentsPerSide + 1;
            // negative Z
            verticesDome[si] = endRimCenter + new Vector3(endRimUnit.z, endRimUnit.y, -endRimUnit.x);
            uvDome[si] = new Vector2(uvTopEdge + 0.5f - uvMidTopToSide * i, uvTopEdge - uvTopEdge);
            colorsDome[si] = DomeCylBottomColor;
            si += DomeSegmentsPerSide + 1;
            // negative X
            verticesDome[si] = endRimCenter - endRimUnit;
            uvDome[si] = new Vector2(uvTopEdge - uvTopEdge, uvTopEdge + uvMidTopToSide * i);
            colorsDome[si] = DomeCylBottomColor;
            si += DomeSegmentsPerSide + 1;
            // positive Z
            verticesDome[si] = endRimCenter + new Vector3(-endRimUnit.z, endRimUnit.y, endRimUnit.x);
            uvDome[si] = new Vector2(uvTopEdge + uvMidTopToSide * i, uvTopEdge + 0.5f + uvTopEdge);
            colorsDome[si] = DomeCylBottomColor;
            // rotate middle points here so we close up the dome
            endRimUnit = rotResult * endRimUnit;
        }
        // ring indices = 4 quad faces in quad strip
        sv += domeSegments + 4;

        #region triangles
        int triIdx = 0;
        int idxStart = 1;
        int idxStop = domeSegments;
        // first triangle fan loop
        for (int f = idxStart; f <= domeSegments; f++)
        {
            indicesDome[triIdx + 0] = 0;
            indicesDome[triIdx + 1] = f;
            indicesDome[triIdx + 2] = idxStop;
            triIdx += 3;
            idxStop = f;
        }
        for (int v = 0; v < 4; v++) // 4 sides
        {
            // low part
            int rimGlobalVertStart = 1 + v * DomeSegmentsPerSide;
            // high part
            int rimMidVertStart = 1 + domeSegments + v * (DomeSegmentsPerSide + 1);
            // now 4 indices per face around the dome
            for (int f = 0; f < DomeSegmentsPerSide; f++)
            {
                // Each quad is split into two triangles: top f, top f+1, bottom f+1 and bottom f,
                // top f, bottom f+1.
                indicesDome[triIdx + 0] = f + rimGlobalVertStart;
                indicesDome[triIdx + 1] = f + rimGlobalVertStart + 1;
                indicesDome[triIdx + 2] = f + rimMidVertStart + 1;
                indicesDome[triIdx + 3] = f + rimMidVertStart;
                indicesDome[triIdx + 4] = f + rimGlobalVertStart;
                indicesDome[triIdx + 5] = f + rimMidVertStart + 1;

                triIdx += 6;
            }
        }
        // fixup quads near dome touching seams
        indicesDome[triIdx - 5] = 1; // (touch last face of first quad strip side)
        #endregion
        // assign mesh data
        Mesh meshDome = SkyDome.mesh;
        meshDome.Clear();
        meshDome.vertices = verticesDome;
        meshDome.uv = uvDome;
        meshDome.colors = colorsDome;
        meshDome.triangles = indicesDome;
        // dome dimension
        float d = Mathf.Max(DomeBottomRadius,DomeTopRadius) * 2f;
        meshDome.bounds = new Bounds(Vector3.zero, new Vector3(d, DomeHeight * 2f, d));
        // skydome, nothing except this material renderQueue offset changes
        int queue = 2370;
        SkyDome.renderer.material.renderQueue = queue + 10;
    }
    /// <summary>
    /// Builds one fog layer as a band of quads from a top ring at DomeFogHeight to a bottom ring at
    /// height 0, with alpha taken from the arguments and colour and UVs matching the dome at those
    /// heights.
    /// </summary>
    private void ConstructSkyDomeFog(int domeSegments, Mesh fogMesh, float fogWidth, float fogAlphaTop, float fogAlphaBottom)
    {
        int nSideRings = 2;
        // Two rings of DomeSegmentsPerSide + 1 points per side, and no apex: 2 * 28 = 56 vertices
        // for 24 segments.
        int numVerts = (nSideRings) * (domeSegments + 4);
        Vector3[] vertices = new Vector3[numVerts];
        Vector2[] uvs = new Vector2[numVerts];
        Color[] colors = new Color[numVerts];
        int numTriangles = domeSegments * (6 * (nSideRings - 1));
        int[] indices = new int[numTriangles];
        // Fraction of the way down from the dome top to the base at fog height: DomeHeight 12000
        // and DomeFogHeight 2000 give t of about 0.83.
        float t = Mathf.InverseLerp(DomeHeight, 0, DomeFogHeight); // interp on height
        // Radius of the dome's straight side at fog height, so the top fog ring sits on the dome
        // surface.
        float radTop = Mathf.Lerp(DomeTopRadius, DomeBottomRadius, t);
        // The bottom ring is pulled inside the dome base by fogWidth, which Reset shrinks layer by
        // layer.
        float radBottom = DomeBottomRadius - fogWidth;
        // UV offset beyond the 0.25 to 0.75 square, scaled by t, so the top ring samples the same
        // part of the texture as the dome does at that height; the bottom ring uses 0.25 and
        // reaches the border.
        float uvEx1 = t * 0.25f;
        float uvEx2 = 0.25f;
        Color colorTop = Color.Lerp(DomeCylTopColor,DomeCylBottomColor,t);
        Color colorBottom = DomeCylBottomColor;
        colorTop.a = fogAlphaTop; colorBottom.a = fogAlphaBottom;

        Vector3 endRimUnit = new Vector3(1f, 0, 1);
        endRimUnit.Normalize();
        float vEx = 0.5f / DomeSegmentsPerSide;
        Quaternion rotResult = Quaternion.Euler(0, 360 / domeSegments, 0);

        // middle rings
        int vi = 0, svi = 0;
        for (int ring = 0; ring < nSideRings; ++ring)
        {
            // With two rings, t here is 0 for the top ring and 1 for the bottom ring; it replaces
            // the height fraction used above.
            t = (float)ring / (nSideRings - 1);
            Vector3 endRimCenter = new Vector3(0, Mathf.Lerp(DomeFogHeight, 0f, t), 0);
            float rad = Mathf.Lerp(radTop, radBottom, t);
            Vector3 endRim = endRimUnit * rad;
            float uvM = Mathf.Lerp(uvEx1, uvEx2, t);
            Color col = Color.Lerp(colorTop, colorBottom, t);
            for (int p = 0; p <= DomeSegmentsPerSide; p++)
            {
                // As in the dome's bottom ring, the extra point repeats the next side's first
                // corner with this side's UVs.
                if (p == DomeSegmentsPerSide) // last point:switch pivot corner
                {
                    endRim = new Vector3(endRimUnit.z, endRimUnit.y, -endRimUnit.x);
                    endRim *= rad;
                }
                // positive X
                int si = svi + p;
                vertices[si] = endRimCenter + endRim;
                uvs[si] = new Vector2(uvEx2 + 0.5f + uvM, uvEx2 + 0.5f - vEx * p);
                colors[si] = col;
                si += DomeSegmentsPerSide + 1;
                // negative Z
                vertices[si] = endRimCenter + new Vector3(endRim.z, endRim.y, -endRim.x);
                uvs[si] = new Vector2(uvEx2 + 0.5f - vEx * p, uvEx2 - uvM);
                colors[si] = col;
                si += DomeSegmentsPerSide + 1;
                // negative X
                vertices[si] = endRimCenter - endRim;
                uvs[si] = new Vector2(uvEx2 - uvM, uvEx2 + vEx * p);
                colors[si] = col;
                si += DomeSegmentsPerSide + 1;
                // positive Z
                vertices[si] = endRimCenter + new Vector3(-endRim.z, endRim.y, endRim.x);
                uvs[si] = new Vector2(uvEx2 + vEx * p, uvEx2 + 0.5f + uvM);
                colors[si] = col;
                endRim = rotResult * endRim;
            }
            vi += (DomeSegmentsPerSide + 1) * 4;
            svi = vi;
        }
        // indices
        int idxIdx = 0;
        for (int row = 0; row < nSideRings - 1; row++)
        {
            for (int s = 0; s < 4; s++) // 4 sides
            {
                // Each side has its own DomeSegmentsPerSide + 1 points per ring, so the quads need
                // no wrap-around fixup.
                int ring0GlobalIndexStart = (DomeSegmentsPerSide + 1) * (s + row * 4);
                int ring1GlobalIndexStart = (DomeSegmentsPerSide + 1) * (s + (row + 1) * 4);

                for (int f = 0; f < DomeSegmentsPerSide; f++)
                {
                    indices[idxIdx] = f + ring0GlobalIndexStart;
                    indices[idxIdx + 1] = f + ring0GlobalIndexStart + 1;
                    indices[idxIdx + 2] = f + ring1GlobalIndexStart + 1;
                    indices[idxIdx + 3] = f + ring1GlobalIndexStart;
                    indices[idxIdx + 4] = f + ring0GlobalIndexStart;
                    indices[idxIdx + 5] = f + ring1GlobalIndexStart + 1;
                    idxIdx += 6;
                }
            }
        }
        // assign mesh data
        fogMesh.Clear();
        fogMesh.vertices = vertices;
        fogMesh.uv = uvs;
        fogMesh.colors = colors;
        fogMesh.triangles = indices;
        // dome fog dimensions
        float d = Mathf.Max(radBottom,radTop) * 2;
        float extraHeight = 1f;
        // The box is shifted down by extraHeight and grown to match, covering the fog band with
        // room to spare above and below.
        fogMesh.bounds = new Bounds(new Vector3(0, -extraHeight, 0), new Vector3(d, (DomeFogHeight + extraHeight) * 2, d));
    }
    /// <summary>
    /// One thunder clip with the side and distance band it is meant for; NumPlays is counted by
    /// PlayThunderEffect to spread use across clips.
    /// </summary>
    [Serializable]
    public class ThunderSound
    {
        public AudioClip Clip;
        [Range(0f, 1f)] public float Volume;
        [Range(-1, 1)] public int Side;
        /// <summary>
        /// Distance band 0, 1 or 2, as computed in PlayThunderEffect; an entry is skipped there
        /// when its band is above the strike's band, unless no entry has been picked yet.
        /// </summary>
        [Range(0, 2)] public int Dist;
        [HideInInspector] public int NumPlays;
    }
}
