// Jobs 1-3, 9, 10, 12-14: the menus, driven as a player would.
using UnityEngine;
using Xunit;

/// <summary>
/// Each fact in this class starts from the scene that the GameTest base constructor loads. That
/// scene has no network, empty PlayerPrefs and Tutorial.LevelNumber at 0, and one 0.02 s frame has
/// already run. The assembly runs tests one at a time because they share static state such as
/// PlayerPrefs and Time.timeScale.
/// </summary>
public class MenuTests : GameTest
{
    [Fact]
    public void StartUpShowsTheMainMenuWithDeviceDefaultsAndPlatformUi()
    {
        // Describe returns the current screen as text. The bracketed names are the menus in it,
        // and the main menu comes first.
        string screen = Host.Describe();
        Assert.StartsWith("[MainMenu]", screen);
        Assert.Contains("[PaintMenu]", screen);
        Assert.DoesNotContain("[InGame]", screen);
        // This machine is no desktop build: touch controls, the mobile defaults (terrain level 2).
        Assert.True(Useful.UseTouchControls);
        // The slider and the saved level agree as level = value × 4: 0.5 here goes with level 2,
        // and 0.75 later in this file stores level 3.
        Assert.Equal(0.5f, Scene.Menus.TerrainQualitySlider.sliderValue);
        // The material name carries the terrain level and the bump mode. The options test below
        // gets "Diffuse" once the bump map is toggled off.
        Assert.Equal("Terrain_2_Bump", Scene.Menus.TerrainQualData[0].Terrains[0].renderer.sharedMaterial.name);
        Assert.Equal(2, PlayerPrefs.GetInt("TerrainQuality"));
        Assert.Contains("Processor Count: [FFFFFF]" + SystemInfo.processorCount, Scene.Menus.DeviceInfoLabel.text);
        Assert.Equal(1.2f, Scene.TimeWeather.MainLight.intensity);
        Assert.True(Useful.FindSoundSourceByClip(Scene.Menus.MenusMusic).isPlaying);
        Assert.True(Scene.Menus.m_water[1].activeSelf);
        Assert.False(Scene.Menus.m_water[0].activeSelf);
        Assert.False(Scene.Menus.ControlsMenu.transform.FindChild("KeysHelp").gameObject.activeSelf);
        Assert.Equal(-300f, Scene.Menus.MainMenu.transform.FindChild("MoreGames").localPosition.y);
    }

    /// <summary>
    /// A nested class is its own fixture. Its beforeLoad action runs after PlayerPrefs.DeleteAll
    /// and before GameScene.Build, so the scene reads these keys as options saved by an earlier
    /// run.
    /// </summary>
    public class SavedOptions : GameTest
    {
        public SavedOptions() : base(NetworkReachability.NotReachable, () =>
        {
            PlayerPrefs.SetInt("FPSLimit", 0);
            PlayerPrefs.SetInt("Shadows", 1);
            PlayerPrefs.SetInt("TerrainBumpmap", 0);
            PlayerPrefs.SetInt("TerrainQuality", 4);
            PlayerPrefs.SetFloat("SoundVolume", 0.8f);
        }) { }

        [Fact]
        public void StoredOptionsWinOverDefaults()
        {
            Assert.False(Scene.Menus.FrameRateLimitCheckbox.isChecked);
            Assert.True(Scene.Menus.ShadowsCheckbox.isChecked);
            // With FPSLimit stored as 0, the checkbox is clear and no frame cap is set, which
            // Unity reports as -1.
            Assert.Equal(-1, Application.targetFrameRate);
            Assert.Equal(LightShadows.Hard, Scene.Menus.MainLight.shadows);
            // Saved level 4 with TerrainBumpmap 0 selects the level-4 Diffuse material, not the
            // level-2 Bump default.
            Assert.Equal("Terrain_4_Diffuse", Scene.Menus.TerrainQualData[0].Terrains[0].renderer.sharedMaterial.name);
            Assert.Equal(0.8f, Useful.SoundMasterVolume);
        }
    }

    /// <summary>
    /// FPSLimit and TerrainQuality are saved here next to the FrameRateLimit key, but the asserts
    /// below show none of them survive the load.
    /// </summary>
    public class OldSettingsKey : GameTest
    {
        public OldSettingsKey() : base(NetworkReachability.NotReachable, () =>
        {
            PlayerPrefs.SetInt("FrameRateLimit", 1);
            PlayerPrefs.SetInt("FPSLimit", 0);
            PlayerPrefs.SetInt("TerrainQuality", 4);
        }) { }

        [Fact]
        public void TheOldFrameRateKeyBringsBackTheDeviceDefaults()
        {
            // Loading deletes the FrameRateLimit key. The checkbox is then on and the terrain is
            // back at level 2, although FPSLimit 0 and level 4 were stored.
            Assert.False(PlayerPrefs.HasKey("FrameRateLimit"));
            Assert.True(Scene.Menus.FrameRateLimitCheckbox.isChecked);
            Assert.Equal(2, PlayerPrefs.GetInt("TerrainQuality"));
        }
    }

    [Fact]
    public void FirstPlayOpensRoute1BriefingThenPlayOpensTheLevelList()
    {
        string screen = Do("click Play");
        Assert.Contains("[RouteBriefingMenu]\n  Title: Route 01\n  Info: In this session", screen);
        Assert.Contains("plane. |  | Weather type : Sun\n", screen);
        // Opening the briefing for the first time writes Route0 as 0. Before that the key was
        // absent, so GetInt would return the -1 fallback.
        Assert.Equal(0, PlayerPrefs.GetInt("Route0", -1));

        // With Route0 at 2, Play opens the level list instead. Level 1 then shows two full stars
        // out of three, and level 2 stays disabled behind its lock.
        PlayerPrefs.SetInt("Route0", 2);
        screen = Do("click Back", "click Play");
        Assert.Contains("[LevelSelectMenu]\n  (Level1)\n    Number: 1\n    Star1 <StarFull>\n    Star2 <StarFull>\n    Star3 <StarEmpty>", screen);
        Assert.Contains("(Level2) disabled\n    Lock <Lock>", screen);
        Assert.Contains("Title: Route 01", Do("click Level1"));
        // Choosing level 1 from the list leaves Tutorial.LevelNumber at 0.
        Assert.Equal(0, Tutorial.LevelNumber);
    }

    [Fact]
    public void MenusStackAndGoBackAndEscapeReturnsToTheMainMenu()
    {
        Assert.Contains("[OptionsMenu]", Do("click Options"));
        Assert.StartsWith("[MainMenu]", Do("click Back"));
        Do("click Controls");
        // Escape closes the Controls screen straight back to the main menu. The wait gives the
        // transition time to finish.
        Assert.StartsWith("[MainMenu]", Do("press Escape", "wait 1"));
        // With nothing below, Back resets to the main menu.
        Assert.StartsWith("[MainMenu]", Do("click DeviceInfo", "click Back"));
    }

    [Fact]
    public void ControlsAndDeviceInfoScreens()
    {
        string screen = Do("click Controls");
        Assert.Contains("TouchHelp: Left stick throttle", screen);
        Assert.DoesNotContain("KeysHelp", screen);
        screen = Do("click Back", "click DeviceInfo");
        Assert.Contains("[DeviceInfoMenu]\n  Info: [00FF00]OS: [FFFFFF]" + SystemInfo.operatingSystem, screen);
    }

    [Fact]
    public void OptionsApplyAndAreSavedAndTheFirstEventOfEachControlIsSkipped()
    {
        Do("click Options");
        // Opening the panel starts the controls; their first events change nothing.
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("SoundVolume"));
        // Each control is applied and saved as soon as it changes.
        Do("slider SoundVolume 0.2", "slider MusicVolume 0.9", "toggle FrameRateLimit", "toggle Shadows");
        // The sound slider moves both the saved SoundVolume and the master volume, which other
        // sound levels are multiplied by.
        Assert.Equal(0.2f, PlayerPrefs.GetFloat("SoundVolume"));
        Assert.Equal(0.2f, Useful.SoundMasterVolume);
        Assert.Equal(0.9f, Useful.FindSoundSourceByClip(Scene.Menus.MenusMusic).volume, 3);
        // FrameRateLimit starts checked in this fixture, so one toggle clears it: no frame cap
        // (-1) and FPSLimit saved as 0.
        Assert.Equal(-1, Application.targetFrameRate);
        Assert.Equal(0, PlayerPrefs.GetInt("FPSLimit"));
        Assert.Equal(LightShadows.Hard, Scene.Menus.MainLight.shadows);

        // Level 3 has no material, so the terrain steps down to level 2; bump off picks Diffuse.
        Do("slider TerrainQuality 0.75");
        Assert.Equal("Terrain_2_Bump", Scene.Menus.TerrainQualData[0].Terrains[1].renderer.sharedMaterial.name);
        // The saved level stays at 3 even though the material used is the level-2 one.
        Assert.Equal(3, PlayerPrefs.GetInt("TerrainQuality"));
        Do("toggle TerrainBumpmap");
        Assert.Equal("Terrain_2_Diffuse", Scene.Menus.TerrainQualData[0].Terrains[1].renderer.sharedMaterial.name);
        Assert.Equal(0, PlayerPrefs.GetInt("TerrainBumpmap"));
    }

    [Fact]
    public void PaintCyclesThroughTheTexturesAndWraps()
    {
        // The menu's material is the same Material object the aircraft body renders with, as the
        // last assert checks. Changing its mainTexture therefore repaints the plane.
        Material paint = Scene.Menus.AircraftMainMaterial;
        Texture[] textures = Scene.Menus.AircraftTextures;
        Do("click PrevPaint");
        Assert.Same(textures[2], paint.mainTexture);
        // Starting from index 2, two Nexts land on index 1. The step has wrapped past the end of
        // the array to index 0 on the way.
        Do("click NextPaint", "click NextPaint");
        Assert.Same(textures[1], paint.mainTexture);
        Assert.Same(paint, Aircraft.GetComponent<AircraftSpecialLighting>().BodyAircraft.sharedMaterial);
    }

    [Fact]
    public void PauseResumeRestartAndBackToTheMainMenu()
    {
        // W stays held through pause and resume until the release at the end of this test.
        Do("click Play", "click StartFlight", "wait 2", "hold W", "wait 1");
        string screen = Do("press Escape");
        Assert.Contains("[PauseMenu]\n  Title: Route 01 Paused", screen);
        Assert.Equal(0f, Time.timeScale);
        // Time.timeScale is 0 while paused, so the throttle must not change during the wait even
        // with W still held.
        float throttle = Aircraft.Throttle;
        Do("wait 1");
        Assert.Equal(throttle, Aircraft.Throttle);

        Assert.Contains("[InGame]", Do("click Resume"));
        Assert.Equal(1f, Time.timeScale);
        // Restart leads back to the route briefing.
        Assert.Contains("Title: Route 01", Do("click Pause", "click Restart"));

        screen = Do("click Back", "click Play", "click Level1", "click StartFlight", "wait 2", "click Pause", "click MainMenu", "wait 2");
        Assert.StartsWith("[MainMenu]", screen);
        // Returning to the main menu leaves timeScale at 0. The menu aircraft is back at route 0's
        // Start point, and the current route index is the main-menu one.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Cessna_New", Aircraft.name);
        Assert.Equal(Scene.RoutesManager.Routes[0].transform.FindChild("Start").position, Aircraft.transform.position);
        Assert.Equal(FlightRoutesManager.IdxMainMenuRoute, Scene.RoutesManager.IdxCrtRoute);
        Do("release W");
    }

    [Fact]
    public void FreeFlightStartsAtARouteStartWithoutCheckpoints()
    {
        string screen = Do("click FreeFlight", "wait 2");
        // Free flight sets the level number to 99 and has no current checkpoint (-1). The camera
        // track and the checkpoint arrow are left off the screen.
        Assert.Equal(99, Tutorial.LevelNumber);
        Assert.Equal(-1, Scene.RoutesManager.CrtCheckpoint);
        Assert.DoesNotContain("(CamTrack)", screen);
        Assert.DoesNotContain("ArrowCheckpoint", screen);
        // The aircraft starts at one of three x positions: 0, 300 or -300.
        Assert.Contains(Aircraft.transform.position.x, new[] { 0f, 300f, -300f });
        Assert.Contains("Title: Route Free Paused", Do("click Pause"));
        // The first play after it still opens route 1 with its tutorial.
        Assert.Contains("Text: Welcome!", Do("click MainMenu", "wait 2", "click Play", "click StartFlight", "wait 2"));
    }
}
