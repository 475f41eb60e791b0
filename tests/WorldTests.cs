// Jobs 17-23 and 25: weather, strikes, caves, detail, water, screenshots, trees, helpers; then their rules.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using TW = TimeWeatherManager;

/// <summary>
/// Tests of the weather presets, lightning and thunder, the cave, detail switching, water, screen
/// capture, trees, the Useful helpers and the sound volumes. Each test runs on a freshly loaded
/// scene.
/// </summary>
public class WorldTests : GameTest
{
    TW Tw { get { return Scene.TimeWeather; } }
    Transform Sky { get { return Scene.Weather.transform; } }

    /// <summary>
    /// Unity's Vector3 == is approximate, so small float errors still pass. On failure the message
    /// shows both vectors.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual) { Assert.True(expected == actual, expected + " != " + actual); }

    /// <summary>
    /// Saves every route before route n with 3 and route n itself with 0, then picks level n from
    /// the list. For example, n = 3 writes Route0 = 3, Route1 = 3 and Route2 = 0. Because Route0 is
    /// set, Play opens the level list rather than the route-1 briefing.
    /// </summary>
    static void StartRoute(int n)
    {
        for (int i = 0; i < n; i++) PlayerPrefs.SetInt("Route" + i, i < n - 1 ? 3 : 0);
        Do("click Play", "click Level" + n, "click StartFlight", "wait 2");
    }

    // A lightning particle at the offset from the sky's centre; returns the thunder it brings.
    AudioSource Bolt(Vector3 offset, float lifetime = 1)
    {
        Do("wait 0.3");
        var bolt = new ParticleSystem.Particle { position = Sky.position + offset, lifetime = lifetime, startLifetime = 1 };
        // Counts the Thunder components already under the sky, so that one created by this bolt
        // shows up as an extra.
        int before = Sky.GetComponentsInChildren<Thunder>().Length;
        // Injects exactly one particle. A lifetime equal to startLifetime marks it as just born;
        // the 0.5 case in the next test gives no thunder.
        Tw.Lightning.SetParticles(new[] { bolt }, 1);
        Do("wait 0.02");
        // Clearing right after the frame keeps the same particle from being seen again by later
        // frames or bolts.
        Tw.Lightning.Clear(true);
        Thunder[] thunders = Sky.GetComponentsInChildren<Thunder>();
        // Returns null when no new Thunder appeared. Otherwise it returns the newest one's
        // AudioSource, since the last component found is taken as the new one.
        return thunders.Length > before ? thunders.Last().GetComponent<AudioSource>() : null;
    }

    [Fact]
    public void PresetsSetSkyLightsWaterCloudsRainAndWind()
    {
        Tw.ApplyPreset(14, Camera.main.transform.position);
        Assert.Equal("Rain and lightningSky", Tw.SkyDome.renderer.sharedMaterial.mainTexture.name);
        Assert.Equal(0.4f, Tw.MainLight.intensity);
        Assert.True(new Color(0.1f, 0.3f, 0.5f) == Tw.Water.sharedMaterial.GetColor("_Color"));
        Assert.True(Tw.Clouds[1].isPlaying && !Tw.Clouds[0].gameObject.activeSelf);
        Assert.True(Tw.Rain.isPlaying && Tw.RainSheets.gameObject.activeSelf && Tw.Lightning.isPlaying);
        AudioSource rain = Useful.FindSoundSourceByClip(Tw.RainSoundClip);
        Assert.True(rain.isPlaying && rain.loop);
        // The expected rain volume is 0.2 times the sound master volume of 0.5, the default that
        // the options test also reads as SoundVolume.
        Assert.Equal(0.2f * 0.5f, rain.volume, 4);
        // Only the rain's ratio decides the sheets, whatever snow or lightning come after it.
        Tw.TimeWeatherPresets.Find(p => p.UniqueId == 3).Lightning = 1;
        Tw.ApplyPreset(3, Vector3.zero);
        Assert.False(Tw.RainSheets.gameObject.activeSelf);
        TW.Preset stormy = Tw.TimeWeatherPresets.Find(p => p.UniqueId == 14);
        stormy.Snow = 0.3f;
        stormy.Lightning = -1;
        Tw.ApplyPreset(14, Vector3.zero);
        // With snow at 0.3 and lightning at -1, the sheets stay on, because the rain value alone
        // decides them.
        Assert.True(Tw.RainSheets.gameObject.activeSelf);

        StartRoute(3);
        // Route 3's weather has no rain: the rain sound source is removed, and the rain and
        // lightning objects are inactive.
        Assert.Null(Useful.FindSoundSourceByClip(Tw.RainSoundClip));
        Assert.False(Tw.Rain.gameObject.activeSelf || Tw.Lightning.gameObject.activeSelf);
        Near(new Vector3(6, 0, 0), Aircraft.WindForce);
        AudioSource wind = Useful.FindSoundSourceByClip(Tw.WindSoundClip);
        // The expected wind volume is 6/9 × 0.25 × 0.5, about 0.083. The last factor is the sound
        // master volume, and 6 is the wind force asserted just above.
        Assert.True(wind.isPlaying && Mathf.Abs(6f / 9 * 0.25f * 0.5f - wind.volume) < 1e-4f);
        // The sky follows the camera, keeping its height.
        Vector3 cam = Camera.main.transform.position;
        Near(new Vector3(cam.x, 0, cam.z), Sky.position);
    }

    [Fact]
    public void NewLightningThundersAndFlashesTheSun()
    {
        StartRoute(2);
        // A particle already halfway through its life counts as old lightning, so Bolt returns
        // null.
        Assert.Null(Bolt(Vector3.up * 500, 0.5f));

        AudioSource thunder = Bolt(Vector3.up * 500);
        Assert.True(thunder.isPlaying);
        // The flash raises the main light to 2 and tints the water's specular colour. Half a
        // second later both are back: intensity 0.4 and white specular.
        Assert.Equal(2f, Tw.MainLight.intensity);
        Assert.True(new Color(0.61f, 0.71f, 0.9f) == Tw.Water.sharedMaterial.GetColor("_SpecColor"));
        Do("wait 0.5");
        Assert.Equal(0.4f, Tw.MainLight.intensity);
        Assert.True(Color.white == Tw.Water.sharedMaterial.GetColor("_SpecColor"));
        Do("wait 3");
        // After three more seconds the Thunder object has been removed from under the sky.
        Assert.Null(Sky.FindChild("Thunder"));
    }

    [Fact]
    public void ModifyPresetCapturesTheLiveState()
    {
        Tw.ApplyPreset(14, Vector3.zero);
        TW.Preset stored = Tw.TimeWeatherPresets.Find(p => p.UniqueId == 14), live = new TW.Preset();
        // ModifyPreset writes the scene's current state into the given preset. The light direction
        // comes back normalized, and -1 marks an effect that is off (snow here).
        Tw.ModifyPreset(live);
        Assert.Same(stored.SkyDomeTexture, live.SkyDomeTexture);
        Assert.Equal(stored.MainLightIntensity, live.MainLightIntensity);
        Near(stored.MainLightDir.normalized, live.MainLightDir);
        Assert.Equal(new[] { 1f, 1, -1, 1 }, new[] { live.Clouds, live.Rain, live.Snow, live.Lightning });
        // Rain without sheets, no lightning.
        Tw.ApplyPreset(3, Vector3.zero);
        Tw.ModifyPreset(live);
        // After preset 3, the captured rain is 0.5 and lightning is -1.
        Assert.Equal(new[] { 0.5f, -1 }, new[] { live.Rain, live.Lightning });
    }

    [Fact]
    public void LightningStrikesTheFastAircraftOnRoute2()
    {
        StartRoute(2);
        // Takes off as in StartRoute1AndTakeOff but on route 2, ending airborne with the gear up.
        Do("hold W", "wait 2", "release W", "wait 7", "hold DownArrow", "wait 0.4", "release DownArrow", "wait 2", "press G");
        LightningStrike strike = Tw.LightningStrike;
        // The strike effect is parented to the aircraft, so its quad moves with the plane.
        Assert.Same(Aircraft.transform, strike.transform.parent);
        // Waits up to 3000 frames, 60 s of game time, for the strike quad to appear.
        for (int i = 0; i < 3000 && !strike.Quad.enabled; i++) Do("wait 0.02");
        // ForwardSpeed × 3.6 turns m/s into km/h. The strike came while the plane was between 150
        // and 250 km/h.
        Assert.InRange(Aircraft.ForwardSpeed * 3.6f, 150, 250);
        string screen = Host.Describe();
        Assert.Contains("Warning: SYSTEM FAILURE!", screen);
        Assert.DoesNotContain("SpeedDial", screen);
        Assert.Equal("Thunder0", Sky.FindChild("Thunder").GetComponent<AudioSource>().clip.name);
        var shown = new HashSet<Vector3>();
        Transform cam = Camera.main.transform;
        // Samples the quad for up to 20 frames while it stays on. Each sample must sit more than
        // 100 units in front of the camera along its view direction.
        for (int i = 0; i < 20 && strike.Quad.enabled; i++, Do("wait 0.02"))
        {
            shown.Add(strike.Quad.transform.localPosition);
            Assert.True(Vector3.Dot(strike.Quad.transform.position - cam.position, cam.forward) > 100f);
        }
        Assert.False(strike.Quad.enabled);
        Assert.True(shown.Count > 1);
        // Every position shown is one of the QuadPositions, and more than one was used.
        Assert.Subset(new HashSet<Vector3>(strike.QuadPositions.Select(p => p.localPosition)), shown);
        screen = Do("wait 3");
        Assert.Contains("Warning: SYSTEM RESTORED", screen);
        Assert.Contains("SpeedDial <Dial>", screen);

        // A strike during the flicker extends it, and the dial comes back when it ends.
        strike.enabled = false;
        // Two 3 s failures sent 1.02 s apart: the first would end at 3 s, the second at 4.02 s. At
        // 3.52 s the failure still holds, and by 4.52 s the dial is back.
        strike.StrikeReceivers[0].SendMessage(3f);
        Do("wait 1.02");
        strike.StrikeReceivers[0].SendMessage(3f);
        Do("wait 2.5");
        Assert.True(Aircraft.SystemFailure);
        Assert.Contains("SpeedDial <Dial>", Do("wait 1"));
        Assert.False(Aircraft.SystemFailure);
    }

    [Fact]
    public void FlyingThroughTheCaveDimsTheAircraftAndMutesTheStorm()
    {
        // The storm preset is applied so that a rain sound exists whose volume the cave can lower.
        Tw.ApplyPreset(14, Camera.main.transform.position);
        AudioSource rain = Useful.FindSoundSourceByClip(Tw.RainSoundClip);
        var lighting = Aircraft.GetComponent<AircraftSpecialLighting>();
        Material body = lighting.BodyAircraft.sharedMaterial;
        GameObject interior = Scene.Tunnel.transform.FindChild("CaveInterior").gameObject;
        Assert.False(interior.activeSelf);

        // Flown in facing +z to DimPoint1: the entrance view, DimPoint0, out of the view, out of DimPoint0, DimPoint1.
        FlyThroughCave(650, 1000);
        Assert.True(interior.activeSelf);
        // Inside the cave, rain falls to a tenth of its 0.1 and lightning strikes are suspended.
        // The spotlight comes on and the body colour's red drops to 0.4.
        Assert.Equal(0.1f * 0.1f, rain.volume, 4);
        Assert.True(Tw.LightningStrike.Suspended && lighting.SpotLight.enabled);
        Assert.Equal(0.4f, body.color.r, 3);

        // Leaving past DimPoint1 restores the rain to 0.1, turns the spotlight off, clears the
        // suspension and makes the body white again.
        FlyThroughCave(1000, 1250);
        Assert.Equal(0.1f, rain.volume, 4);
        Assert.False(Tw.LightningStrike.Suspended || lighting.SpotLight.enabled);
        Assert.True(Color.white == body.color);
    }

    // Moves the aircraft along the cave's axis and sends the trigger messages that the engine would as
    // its position enters and leaves the cave's trigger boxes.
    void FlyThroughCave(float fromZ, float toZ)
    {
        BoxCollider[] triggers = Scene.Tunnel.GetComponentsInChildren<BoxCollider>();
        // SqrDistance is zero when the point lies in or on a box. So a box's result changing
        // between z - 1 and z marks the step where the aircraft crossed its boundary.
        Func<float, Collider, bool> within = (z, c) => c.bounds.SqrDistance(new Vector3(300, 22, z)) == 0;
        // Steps 1 m at a time, so a box thicker than a metre is never stepped over unseen.
        for (float z = fromZ + 1; z <= toZ; z++)
        {
            Aircraft.transform.position = new Vector3(300, 22, z);
            foreach (BoxCollider c in triggers)
                if (within(z, c) != within(z - 1, c))
                    Do("send Cessna " + (within(z, c) ? "OnTriggerEnter " : "OnTriggerExit ") + c.name);
        }
        // One frame lets the cave act on the last messages.
        Do("wait 0.02");
    }

    [Fact]
    public void LighthouseShowsDetailOnlyNearAndInFrontOfItsBorders()
    {
        var lod = Scene.Lod.GetComponent<LODScript>();
        // Moves the camera, runs one frame and asserts exactly one of the high and low detail
        // objects is active. It then reports whether the high one is.
        Func<float, bool> hqFrom = z =>
        {
            Camera.main.transform.position = new Vector3(200, 50, z);
            Do("wait 0.02");
            Assert.NotEqual(lod.ObjectHQ.activeSelf, lod.ObjectLQ.activeSelf);
            return lod.ObjectHQ.activeSelf;
        };
        Assert.False(hqFrom(-300)); // 1100 from the locator
        Assert.True(hqFrom(100));
        var border = new GameObject("Border").transform;
        border.position = new Vector3(200, 0, 500);
        lod.Borders = new[] { border };
        // With one border at z 500, the camera at z 400 gets the low-detail object.
        Assert.False(hqFrom(400));
    }

    [Fact]
    public void WaterPlaneSnapsUnderAFarCameraAndResetsWhenTheRouteEnds()
    {
        Do("click FreeFlight", "wait 2");
        Aircraft.transform.position = new Vector3(0, 2, 1500);
        // After 2.1 s far from the origin, the water plane sits under the camera within 1 unit in
        // x and z.
        Do("wait 2.1");
        Vector3 cam = Camera.main.transform.position;
        Assert.True(Vector3.Distance(new Vector3(cam.x, 0, cam.z), Scene.WaterPlane.transform.position) < 1);
        Do("click Pause", "click MainMenu", "wait 2");
        // Going back to the main menu puts the water plane back at the origin.
        Near(Vector3.zero, Scene.WaterPlane.transform.position);
    }

    [Fact]
    public void CaptureCameraShootsOnCAndRestoresLightsOnV()
    {
        // The game's camera shoots on C and leaves the weather's lighting alone.
        Assert.Contains("Screen Captured", Log(() => Do("press C")));
        Assert.True(Tw.MainLight.enabled);

        // Engine.Reset empties the scene, so the CaptureCamera below runs with only its own two
        // lights.
        Engine.Reset();
        Light main = null, aux = null;
        Engine.Load(() =>
        {
            var capture = new GameObject("Capture").AddComponent<CaptureCamera>();
            main = capture.MainLight = new GameObject("Main").AddComponent<Light>();
            aux = capture.AuxLight = new GameObject("Aux").AddComponent<Light>();
            capture.WhiteAmbient = true;
        });
        // The gray ambient is set before the first frame. WhiteAmbient then replaces it with white
        // and turns off both lights.
        RenderSettings.ambientLight = Color.gray;
        Engine.Frame(0.02f);
        Assert.False(main.enabled || aux.enabled);
        Assert.True(Color.white == RenderSettings.ambientLight);
        Input.SetKey(KeyCode.C, true);
        // C shoots a 2560x1440 image named CapturedImage.png.
        Assert.Contains("CaptureScreenshot: CapturedImage.png 2560x1440\nScreen Captured", Log(() => Engine.Frame(0.02f)));
        Input.SetKey(KeyCode.V, true);
        Engine.Frame(0.02f);
        Assert.True(main.enabled && aux.enabled);
        // V turns the lights back on and brings back the gray ambient that was there before the
        // capture.
        Assert.True(Color.gray == RenderSettings.ambientLight);
    }

    [Fact]
    public void TreesAreBuiltIntoOneQuadMesh()
    {
        Mesh mesh = Scene.Trees.GetComponent<MeshFilter>().mesh;
        Assert.Equal(4, mesh.vertices.Length);
        // Two triangles share vertices 1 and 3, making one quad from four vertices.
        Assert.Equal(new[] { 0, 1, 3, 1, 2, 3 }, mesh.triangles);
        Vector3 face = Vector3.Cross(mesh.vertices[1] - mesh.vertices[0], mesh.vertices[3] - mesh.vertices[0]).normalized;
        // Every normal equals the normal of the first triangle, worked out from its edges.
        Assert.All(mesh.normals, n => Assert.True(n == face));
    }

    [Fact]
    public void HelpersMoveTransformsMarkCrashesReadTheUiCamera()
    {
        Transform t = new GameObject("T").transform;
        t.parent = Sky;
        // YZ takes the two values as y and z; x stays 0.
        Useful.ChangeTransformLocalPos(t, Useful.ElemName.YZ, 5, 6);
        Near(new Vector3(0, 5, 6), t.localPosition);
        Useful.ChangeTransformLocalScale(t, Useful.ElemName.X, 3);
        Near(new Vector3(3, 1, 1), t.localScale);
        // XYZ with only two values throws IndexOutOfRangeException.
        Assert.Throws<IndexOutOfRangeException>(() => Useful.ChangeTransformPos(t, Useful.ElemName.XYZ, 1, 2));

        Useful.CrashMonitoringEnabled = false;
        // With monitoring off, a marker logs nothing.
        Assert.Equal("", Log(() => Useful.SetCrashMarker("WorldA", 1, true)));
        Useful.CrashMonitoringEnabled = true;
        string log = Log(() => { Useful.SetCrashMarker("WorldA", 1); Useful.SetCrashMarker("WorldB", 2); Useful.SetCrashMarker("WorldA", 3, true); });
        Useful.CrashMonitoringEnabled = false;
        // WorldA was set twice and shows B:3 with I:2, while WorldB was set once and shows B:2
        // with I:1.
        Assert.Contains("WorldB | B:2 | I:1\nWorldA | B:3 | I:2\n", log);

        Assert.Equal(1f, CamUI.HalfHeight);
        // HalfWidth is HalfHeight times the 1280 by 720 aspect ratio.
        Assert.Equal(1280f / 720, CamUI.HalfWidth, 4);
        // A tfQuad equal to the one built here is found in the static quads list.
        Assert.Contains(new tfQuad(1, 2, 3), tfQuad.quads);
    }

    [Fact]
    public void DomeAndFogMeshesHaveTheirSizesAndIndicesInRange()
    {
        var meshes = new[] { Tw.SkyDome }.Concat(Tw.SkyDomeFogs).Select(f => f.mesh).ToArray();
        // One sky dome and three fog meshes, in that order, with these vertex counts.
        Assert.Equal(new[] { 53, 56, 56, 56 }, meshes.Select(m => m.vertices.Length));
        Assert.Equal(new[] { 216, 144, 144, 144 }, meshes.Select(m => m.triangles.Length));
        // Every triangle index must name an existing vertex of its own mesh.
        Assert.All(meshes, m => Assert.All(m.triangles, i => Assert.InRange(i, 0, m.vertices.Length - 1)));
    }

    [Fact]
    public void ThunderPicksTheLeastPlayedSoundOfItsBandAndPansToItsSide()
    {
        StartRoute(2);
        Vector3 up = Vector3.up, right = Camera.main.transform.right;
        Func<AudioSource, string> heard = a => a.clip.name + " " + a.pitch + " " + a.pan;
        // Bolts straight up at 500 and 5000 test distance bands.
        Assert.Equal("Thunder0 1 0", heard(Bolt(up * 500)));
        // Above 3000 every sound qualifies; on a tie the last wins, then the least played.
        Assert.Equal("Thunder2 1 0", heard(Bolt(up * 5000)));
        // The second bolt above 3000 gets Thunder1 at pitch 0.75.
        Assert.Equal("Thunder1 0.75 0", heard(Bolt(up * 5000)));
        // A bolt at 2000 gets Thunder1 at pitch 1.
        Assert.Equal("Thunder1 1 0", heard(Bolt(up * 2000)));
        // The side goes by direction: 100 m off the centre line at 500 m is still ahead.
        Assert.Equal("Thunder0 1 0", heard(Bolt(up * 500 + right * 100)));
        // Mostly to the right gives pan 0.25, mostly to the left -0.25.
        Assert.Equal("Thunder0 1 0.25", heard(Bolt(up * 100 + right * 500)));
        Assert.Equal("Thunder0 1 -0.25", heard(Bolt(up * 100 - right * 500)));
    }

    [Fact]
    public void DimFactorBlendsNearPointsByInverseSquareAndIsZeroAtTheEnds()
    {
        var cave = Scene.Tunnel.GetComponent<TunnelCave>();
        Func<float, float, int, float> dim = (x, z, i) => cave.ComputeDimFactor(new Vector3(300 + x, 22, z), i);
        // DimPoint0 and DimPoint3 are the cave's ends, and the factor there is 0 whatever the
        // position.
        Assert.Equal(0f, dim(0, 950, 0));
        Assert.Equal(0f, dim(0, 1150, 3));
        // Standing on DimPoint1 gives 0.6.
        Assert.Equal(0.6f, dim(0, 1000, 1), 4);
        Assert.Equal(0.3f, dim(0, 950, 1), 4); // between DimPoint0 and 1
        Assert.Equal(0.62f, dim(0, 1025, 1), 4); // between 1 and 2: weights 9 to 1
        Assert.Equal(0.5f, dim(100, 1000, 1), 4); // beside 1: all three, weights 1, 2, 1
    }

    [Fact]
    public void InsideIsDecidedByFacingAtTheEndsAndOutsideByPosition()
    {
        // Index starts at -5, and CheckInside writes it through the ref parameter. After the calls
        // below it holds 3.
        var cave = Scene.Tunnel.GetComponent<TunnelCave>();
        Transform plane = new GameObject("Probe").transform;
        plane.position = new Vector3(300, 22, 1050);
        int index = -5;
        Func<int, Collider> point = i => i < 0 ? cave.EntrancesPOW[0] : cave.DimmingPoints[i].Collider;
        Func<int, bool> inside = i => cave.CheckInside(point(i), plane, ref index);
        Func<int, bool> outside = i => cave.CheckOutside(point(i), plane);
        // Facing +z: in at the first end, out at the last, in at a middle point; -1 is the entrance.
        Assert.Equal(new[] { true, true, false, false }, new[] { inside(0), inside(2), inside(3), inside(-1) });
        Assert.Equal(3, index);
        // Facing -z swaps the ends: DimPoint0 no longer counts as inside, and DimPoint3 does.
        plane.forward = Vector3.back;
        Assert.Equal(new[] { false, true }, new[] { inside(0), inside(3) });
        // At z 1050, CheckOutside is false for both ends, a middle point and the entrance. Only z
        // 850 beyond DimPoint0 and z 1250 beyond DimPoint3 count as outside.
        Assert.Equal(new[] { false, false, false, false }, new[] { outside(0), outside(3), outside(1), outside(-1) });
        plane.position = new Vector3(300, 22, 850);
        Assert.True(outside(0));
        plane.position = new Vector3(300, 22, 1250);
        Assert.True(outside(3));
    }

    [Fact]
    public void SoundVolumesAreTheirOwnTimesTheMatchingMaster()
    {
        var owner = new GameObject("Sounds");
        AudioClip effectClip = new AudioClip(), musicClip = new AudioClip();
        Useful.ChangeSoundMasterVolume(0.5f);
        Useful.ChangeMusicMasterVolume(0.25f);
        AudioSource effect = Useful.AddSoundEffect(owner, effectClip, false, 0.8f);
        AudioSource music = Useful.AddMusicSource(owner, musicClip, 0.8f);
        // Effect volume is 0.8 × sound master 0.5 = 0.4. Music is 0.8 × music master 0.25 = 0.2.
        Assert.Equal(new[] { 0.4f, 0.2f }, new[] { effect.volume, music.volume });
        Useful.ChangeSoundMasterVolume(1);
        Assert.Equal(new[] { 0.8f, 0.2f }, new[] { effect.volume, music.volume });
        Useful.ChangeSoundSourceVolumeSelf(music, 0.4f);
        Useful.ChangeSoundSourceVolumeSelf(effectClip, 0.3f);
        // The own volume can be set by source or by clip: effect 0.3 × 1 = 0.3, music 0.4 × 0.25 =
        // 0.1.
        Assert.Equal(new[] { 0.3f, 0.1f }, new[] { effect.volume, music.volume });
        // An unregistered source is scaled once and then left alone.
        AudioSource loose = owner.AddComponent<AudioSource>();
        Useful.ChangeSoundSourceVolumeSelf(loose, 0.6f);
        Useful.ChangeSoundMasterVolume(0.5f);
        // Halving the sound master gives the effect 0.3 × 0.5 = 0.15. The unregistered source
        // keeps the 0.6 it was given.
        Assert.Equal(new[] { 0.15f, 0.6f }, new[] { effect.volume, loose.volume });
        Useful.RemoveSoundSource(effect);
        // Sources can be removed by the source itself or, with a null source, by clip.
        Useful.RemoveSoundSource(null, musicClip);
        Do("wait 0.02");
        Assert.Null(Useful.FindSoundSourceByClip(effectClip));
        Assert.Null(Useful.FindSoundSourceByClip(musicClip));
        // After a frame both removed components are destroyed, and Unity's overloaded == reports
        // them as null.
        Assert.True(effect == null && music == null);
    }
}
