// The game's scene, built in code in its plainest working form, as the engine would load it from the
// scene file. Art and sound are blank placeholders: plain materials, 1x1 textures and silent clips.
using System.Collections.Generic;
using UnityEngine;

public class GameScene
{
    /// <summary>
    /// Layer for the aircraft. CreateAircraft sets it on the root before adding parts, so Obj
    /// copies it to every child, including CamPivot and the spot light.
    /// </summary>
    public const int AircraftLayer = 8;
    /// <summary>
    /// These are Unity's built-in layer indices: 5 is UI, 2 is Ignore Raycast and 4 is Water.
    /// </summary>
    const int UILayer = 5;
    const int IgnoreRaycastLayer = 2;
    const int WaterLayer = 4;

    /// <summary>
    /// These are the roots of the scene, set while Create runs. CreateAircraft and the end of
    /// Create read UI, Weather, RoutesManager and Aircraft, so the Create* calls have to keep their
    /// order.
    /// </summary>
    public GameObject UI, MainCamera, AircraftPrefab, Aircraft, Weather, Tunnel, Lod, Trees, WaterPlane;
    public MenusManager Menus;
    public FlightParamsIndicators Hud;
    public FlightRoutesManager RoutesManager;
    public TimeWeatherManager TimeWeather;

    // Clears the running scene and loads this one.
    public static GameScene Build()
    {
        Engine.Reset();
        var scene = new GameScene();
        // Create is handed to the engine as a delegate rather than called here, so the fields of
        // the returned scene are filled by that call.
        Engine.Load(scene.Create);
        return scene;
    }

    /// <summary>
    /// With a parent, the new object copies the parent's layer at that moment only, so a layer must
    /// be set on a root before its children are made.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, Vector3 localPos = default(Vector3))
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            go.transform.parent = parent;
            go.layer = parent.gameObject.layer;
        }
        // This is set after parenting so the offset is taken in the parent's space. For example,
        // DimPoint2 at (0, 20, 200) under the cave at (300, 2, 900) lands at world (300, 22,
        // 1100); with no parent it is the world position.
        go.transform.localPosition = localPos;
        return go;
    }

    static Material Mat(string name)
    {
        // Every material uses the built-in Diffuse shader in white. Each call makes a new
        // material, so the three SkyDomeFog objects get three separate ones.
        var mat = new Material(Shader.Find("Diffuse"));
        mat.name = name;
        mat.color = Color.white;
        return mat;
    }

    static MeshRenderer Rend(GameObject go, Material mat)
    {
        var rend = go.AddComponent<MeshRenderer>();
        rend.sharedMaterial = mat;
        return rend;
    }

    /// <summary>
    /// Center and size are in the object's local space. Trigger defaults to false, so only the
    /// cave's entrance and dimming points are made as triggers.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>
    /// Makes a mono clip of seconds*1000 samples at 1000 Hz, so Clip("Rain", 10f) holds 10000
    /// samples and lasts 10 s.
    /// </summary>
    static AudioClip Clip(string name, float seconds) { return AudioClip.Create(name, (int)(seconds * 1000), 1, 1000, false, false); }
    static Texture2D Tex(string name) { return new Texture2D(1, 1) { name = name }; }

    static UIPanel Panel(Transform parent, string name) { return Obj(name, parent).AddComponent<UIPanel>(); }

    /// <summary>
    /// The component goes on a fresh child object, which takes the parent's layer through Obj.
    /// </summary>
    static T Widget<T>(Transform parent, string name) where T : UIWidget { return Obj(name, parent).AddComponent<T>(); }

    static UILabel Label(Transform parent, string name, string text)
    {
        UILabel label = Widget<UILabel>(parent, name);
        label.text = text;
        return label;
    }

    static UISprite Sprite(Transform parent, string name, string spriteName)
    {
        UISprite sprite = Widget<UISprite>(parent, name);
        sprite.spriteName = spriteName;
        return sprite;
    }

    /// <summary>
    /// Adds a UIButtonMessage that names target and functionName, then a UIButton; Host's click
    /// command checks both. The gear and brakes buttons pass a null target.
    /// </summary>
    static UIButton Button(Component parent, string name, GameObject target, string functionName)
    {
        GameObject go = Obj(name, parent.transform);
        var msg = go.AddComponent<UIButtonMessage>();
        msg.target = target;
        msg.functionName = functionName;
        return go.AddComponent<UIButton>();
    }

    /// <summary>
    /// This is an instance method because sliders, like checkboxes, report to the UI root. It only
    /// works after Create has set UI.
    /// </summary>
    UISlider Slider(Component parent, string name, string functionName)
    {
        var slider = Obj(name, parent.transform).AddComponent<UISlider>();
        slider.eventReceiver = UI;
        slider.functionName = functionName;
        return slider;
    }

    UICheckbox Checkbox(Component parent, string name, string functionName)
    {
        var checkbox = Obj(name, parent.transform).AddComponent<UICheckbox>();
        checkbox.eventReceiver = UI;
        checkbox.functionName = functionName;
        return checkbox;
    }

    void Create()
    {
        // The MainCamera tag lets Camera.main find this camera.
        MainCamera = Obj("Main Camera");
        MainCamera.tag = "MainCamera";
        MainCamera.AddComponent<Camera>().farClipPlane = 15000f;
        // Target and MoveNotify are filled at the end of Create, once the aircraft and the weather
        // object exist.
        var follow = MainCamera.AddComponent<SmoothFollow>();
        MainCamera.AddComponent<RealDTUpdate>();
        MainCamera.AddComponent<AudioListener>();
        MainCamera.AddComponent<CaptureCamera>();
        // A separate orthographic camera on the UI layer draws the widgets; an orthographic size
        // of 1 gives a view two world units high.
        GameObject uiCamera = Obj("UI Camera");
        uiCamera.layer = UILayer;
        Camera uiCam = uiCamera.AddComponent<Camera>();
        uiCam.orthographic = true;
        uiCam.orthographicSize = 1f;

        // The layer is set before any widget is made, so Obj gives layer 5 to every menu and HUD
        // object below this root.
        UI = Obj("UI Root");
        UI.layer = UILayer;
        // MenusManager starts first, so the option controls that it hides start only when shown.
        Menus = UI.AddComponent<MenusManager>();
        Hud = UI.AddComponent<FlightParamsIndicators>();
        UI.AddComponent<UIRoot>().manualHeight = 720;

        // One light serves as the sun for TimeWeatherManager as MainLight and is also given to
        // MenusManager.
        var sun = Obj("Sun").AddComponent<Light>();
        sun.shadows = LightShadows.Hard;
        // Order matters here. CreateWorld fills fields of Menus; CreateMenus makes the paint
        // material and ControlsMenu that CreateAircraft and the list below use; CreateRoutes must
        // come before CreateAircraft, which spawns at route 0's Start.
        CreateWorld(sun);
        CreateMenus(sun);
        CreateHud();
        CreateRoutes();
        CreateAircraft();
        // CamPivot is looked up on the spawned aircraft, where it sits 2 units above the root.
        follow.Target = Aircraft.transform.FindChild("CamPivot");
        // Each camera move calls OnCameraMove on the weather object.
        follow.MoveNotify = new[] { new SmoothFollow.CamMoveNotify { Receiver = Weather, FunctionName = "OnCameraMove" } };
        // The camera starts at route 0's CamPosStart. For x = 0 that is (10, 8, -25), beside and
        // behind the aircraft start at (0, 2, 0).
        Transform camStart = RoutesManager.Routes[0].transform.FindChild("CamPosStart");
        MainCamera.transform.position = camStart.position;

        var ads = Obj("AdManager").AddComponent<AdManager>();
        ads.numberOfPlaysToShowAd = 2;
        ads.afterFirstTime = 3;
        // This is added after CreateMenus, so MoreGames comes last in the main menu and sends
        // MoreGamesClicked to the ad manager's object rather than to the UI root.
        Button(Menus.MainMenu, "MoreGames", ads.gameObject, "MoreGamesClicked");
        UIPanel inHouseAd = Panel(UI.transform, "InHouseAd");
        inHouseAd.gameObject.tag = "IHAD";
        UITexture banner = Widget<UITexture>(inHouseAd.transform, "Banner");
        banner.gameObject.AddComponent<AdOpener>();
        // The banner's message gets a function name but no target here.
        banner.gameObject.AddComponent<UIButtonMessage>().functionName = "OpenURL";
        Obj("Tutorial").AddComponent<Tutorial>();

        // This is built last because it looks up MoreGames, made just above, along with the
        // KeysHelp and TouchHelp labels from CreateMenus. FindChild returns null for a missing
        // name, and .gameObject would then throw.
        Menus.HideMoveUIElements = new[]
        {
            new MenusManager.PlatformSpecificUI { UIElement = Menus.ControlsMenu.transform.FindChild("KeysHelp").gameObject, OnMobile = true },
            new MenusManager.PlatformSpecificUI { UIElement = Menus.ControlsMenu.transform.FindChild("TouchHelp").gameObject, OnMobile = false },
            new MenusManager.PlatformSpecificUI { UIElement = Menus.MainMenu.transform.FindChild("MoreGames").gameObject, HideOrMoveY = -300f, OnMobile = true },
        };
    }

    void CreateWorld(Light sun)
    {
        // One terrain material is shared by the island, the mountain and both lighthouse models.
        var terrainMat = Mat("Terrain");
        // Registers six materials, one per splat count and suffix: Terrain_1_Bump and
        // Terrain_1_Diffuse, then the same for 2, up to Terrain_4_Diffuse.
        foreach (int splats in new[] { 1, 2, 4 })
            foreach (string suffix in new[] { "Bump", "Diffuse" })
                Resources.Add("Terrain_" + splats + "_" + suffix, Mat("Terrain_" + splats + "_" + suffix));
        GameObject island = Obj("Island");
        // The box is centered at y -48 and is 100 high, so it spans y -98 to 2 and its top matches
        // each route's Start height of 2. It covers x -1500 to 1500 and z -1500 to 4500.
        Box(island, new Vector3(0f, -48f, 1500f), new Vector3(3000f, 100f, 6000f));
        Rend(island, terrainMat);
        GameObject mountain = Obj("Mountain", null, new Vector3(-700f, 2f, 1200f));
        // The box center is raised by half its height, so the 300-unit cube stands from y 2 to 302
        // on the island surface.
        Box(mountain, new Vector3(0f, 150f, 0f), new Vector3(300f, 300f, 300f));
        Rend(mountain, terrainMat);
        GameObject waterCollider = Obj("WaterCollider");
        waterCollider.layer = WaterLayer;
        // A 60000-unit slab on the Water layer, with its top at y 0 and its bottom at -100.
        Box(waterCollider, new Vector3(0f, -50f, 0f), new Vector3(60000f, 100f, 60000f));

        var waterMat = Mat("Water");
        WaterPlane = Obj("WaterPlane");
        WaterPlane.layer = WaterLayer;
        Rend(WaterPlane, waterMat);
        // A thin 2000x2000 box at the plane's own position. The WaterplaneFollow added next is
        // also handed to Menus below.
        Box(WaterPlane, Vector3.zero, new Vector3(2000f, 0.1f, 2000f));
        var waterFollow = WaterPlane.AddComponent<WaterplaneFollow>();
        GameObject waterSimple = Obj("WaterSimple");
        Rend(waterSimple, Mat("WaterSimple"));

        Weather = Obj("TimeWeather");
        TimeWeather = Weather.AddComponent<TimeWeatherManager>();
        // tw and w are short names for the manager and its transform; every weather part below is
        // parented under w.
        TimeWeatherManager tw = TimeWeather;
        Transform w = Weather.transform;
        GameObject domeRoot = Obj("SkyDomeRoot", w);
        GameObject dome = Obj("SkyDome", domeRoot.transform);
        tw.SkyDome = dome.AddComponent<MeshFilter>();
        Rend(dome, Mat("SkyDome"));
        // Three fog domes sit under the same root as the sky dome.
        tw.SkyDomeFogs = new MeshFilter[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject fog = Obj("SkyDomeFog" + i, domeRoot.transform);
            tw.SkyDomeFogs[i] = fog.AddComponent<MeshFilter>();
            Rend(fog, Mat("SkyDomeFog"));
        }
        tw.MainLight = sun;
        tw.AuxLight = Obj("AuxLight", w).AddComponent<Light>();
        // Reuses the renderer added to WaterPlane above.
        tw.Water = WaterPlane.GetComponent<MeshRenderer>();
        // As a child of WaterPlane, this object takes the Water layer.
        tw.ShadowOnWater = Rend(Obj("ShadowOnWater", WaterPlane.transform), Mat("ShadowOnWater"));
        // Two cloud systems in order: plain clouds at index 0 and storm clouds at index 1.
        tw.Clouds = new[] { Obj("Clouds", w).AddComponent<ParticleSystem>(), Obj("StormClouds", w).AddComponent<ParticleSystem>() };
        tw.Rain = Obj("Rain", w).AddComponent<ParticleSystem>();
        // Rain sheets are nested under the rain system rather than the weather root.
        tw.RainSheets = Obj("RainSheets", tw.Rain.transform).AddComponent<ParticleSystem>();
        tw.Snow = Obj("Snow", w).AddComponent<ParticleSystem>();
        tw.Lightning = Obj("Lightning", w).AddComponent<ParticleSystem>();
        tw.RainSoundClip = Clip("Rain", 10f);
        tw.WindSoundClip = Clip("Wind", 10f);
        tw.WindForce = Obj("WindForce", w).transform;
        tw.ThunderSounds = new TimeWeatherManager.ThunderSound[3];
        // Three thunder entries with Dist 0, 1 and 2, each a 3 s clip at volume 0.8.
        for (int i = 0; i < 3; i++)
            tw.ThunderSounds[i] = new TimeWeatherManager.ThunderSound { Clip = Clip("Thunder" + i, 3f), Volume = 0.8f, Dist = i };

        GameObject strikeObj = Obj("LightningStrike", w);
        LightningStrike strike = strikeObj.AddComponent<LightningStrike>();
        strike.Quad = Rend(Obj("Quad", strikeObj.transform), Mat("Lightning"));
        // The strike turns its +z to the camera, so the quads stand on the far side of the aircraft.
        strike.QuadPositions = new Transform[4];
        // Traced: i=0 gives (-40,30,-150), 1 gives (40,30,-150), 2 gives (-40,60,-150) and 3 gives
        // (40,60,-150). That is two columns 80 apart at two heights.
        for (int i = 0; i < 4; i++)
            strike.QuadPositions[i] = Obj("QuadPos" + i, strikeObj.transform, new Vector3(i % 2 == 0 ? -40f : 40f, i < 2 ? 30f : 60f, -150f)).transform;
        // In km/h: the aircraft's cruise speed draws strikes.
        strike.SpeedStrikeMin = 150f;
        strike.SpeedStrikeMax = 250f;
        // A strike is reported to both the UI root and the weather object under the same callback
        // name.
        strike.StrikeReceivers = new[]
        {
            new Useful.EventReceivers { ReceiverObject = UI, CallbackFunction = "OnLightningStrike" },
            new Useful.EventReceivers { ReceiverObject = Weather, CallbackFunction = "OnLightningStrike" },
        };
        tw.LightningStrike = strike;
        // Presets are identified by id. The routes below pick 1 (Sun), 14 (Rain and lightning) and
        // 12 (Wind) through TimeWeatherId.
        tw.TimeWeatherPresets = new List<TimeWeatherManager.Preset>
        {
            Preset(1, "Sun", new Color(0.3f, 0.5f, 0.9f), 1.2f, 0, -1f, -1f, Vector3.zero),
            Preset(3, "Rain", new Color(0.4f, 0.4f, 0.5f), 0.6f, 1, 0.5f, -1f, Vector3.zero),
            Preset(12, "Wind", new Color(0.4f, 0.6f, 0.9f), 1f, 0, -1f, -1f, new Vector3(6f, 0f, 0f)),
            Preset(14, "Rain and lightning", new Color(0.2f, 0.2f, 0.3f), 0.4f, 1, 1f, 1f, Vector3.zero),
        };

        Menus.MainLight = sun;
        Menus.WaterCollider = waterCollider.GetComponent<Collider>();
        Menus.WaterFollow = waterFollow;
        // Both water objects, the simple one and the full plane, are given to Menus together.
        Menus.m_water = new[] { waterSimple, WaterPlane };
        // A single terrain quality entry lists the island and the mountain.
        Menus.TerrainQualData = new[] { new MenusManager.TerrainQualityData { Name = "Terrain", Terrains = new[] { island, mountain } } };

        // A cave beside route 2: an entrance seen from outside, four dimming points and its interior.
        Tunnel = Obj("Cave", null, new Vector3(300f, 2f, 900f));
        // This is set before the children are made, so the entrance, dimming points and interior
        // all get Ignore Raycast too.
        Tunnel.layer = IgnoreRaycastLayer;
        TunnelCave cave = Tunnel.AddComponent<TunnelCave>();
        // The entrance view reaches the first dimming point, so the aircraft is inside before it leaves the view.
        GameObject entrance = Obj("CaveEntrance", Tunnel.transform, new Vector3(0f, 20f, -100f));
        // The trigger is 200 deep and centered 100 before the cave origin, so it spans local z
        // -200 to 0 and overlaps DimPoint0, which spans z -5 to 5.
        cave.EntrancesPOW = new Collider[] { Box(entrance, Vector3.zero, new Vector3(80f, 60f, 200f), true) };
        // One dim factor per point, in z order: 0 at the mouth, 0.6 and 0.8 inside, and 0 at the
        // far end. The array length sets the point count.
        float[] dims = { 0f, 0.6f, 0.8f, 0f };
        cave.DimmingPoints = new TunnelCave.DimmingPoint[dims.Length];
        for (int i = 0; i < dims.Length; i++)
        {
            // The points are 100 apart along +z, at local z 0, 100, 200 and 300. Each is a thin
            // 60x40x10 trigger.
            GameObject point = Obj("DimPoint" + i, Tunnel.transform, new Vector3(0f, 20f, i * 100f));
            cave.DimmingPoints[i] = new TunnelCave.DimmingPoint { Collider = Box(point, Vector3.zero, new Vector3(60f, 40f, 10f), true), DimFactor = dims[i] };
        }
        GameObject interior = Obj("CaveInterior", Tunnel.transform);
        Rend(interior, Mat("CaveInterior"));
        cave.Interiors = new[] { interior };

        // A high-detail and a low-detail copy sit under one LODScript, with one locator and an
        // empty border list.
        Lod = Obj("Lighthouse", null, new Vector3(200f, 2f, 800f));
        LODScript lod = Lod.AddComponent<LODScript>();
        lod.ObjectHQ = Obj("LighthouseHQ", Lod.transform);
        Rend(lod.ObjectHQ, terrainMat);
        lod.ObjectLQ = Obj("LighthouseLQ", Lod.transform);
        Rend(lod.ObjectLQ, terrainMat);
        lod.Locators = new[] { Obj("Locator", Lod.transform).transform };
        lod.Borders = new Transform[0];

        Trees = Obj("Trees", null, new Vector3(-100f, 2f, 300f));
        TreeManager trees = Trees.AddComponent<TreeManager>();
        trees.m_texturesOnRow = 4f;
        trees.m_tree1 = new Vector2(0f, 0.5f);
        Trees.GetComponent<MeshRenderer>().sharedMaterial = Mat("Trees");
    }

    /// <summary>
    /// Only the sky color, sun intensity, clouds, rain, lightning and wind vary; dome, fog, light
    /// and water values are fixed, and Snow is -1 in every preset made here.
    /// </summary>
    static TimeWeatherManager.Preset Preset(int id, string description, Color sky, float sunIntensity, int clouds, float rain, float lightning, Vector3 wind)
    {
        // The sky texture is named after the description, for example "RainSky". The lower
        // cylinder color is halfway to white, so Sun's (0.3, 0.5, 0.9) gives (0.65, 0.75, 0.95).
        return new TimeWeatherManager.Preset(id, description)
        {
            SkyDomeTexture = Tex(description + "Sky"),
            DomeBottomRadius = 16000f, DomeTopRadius = 12000f, DomeHeight = 12000f,
            DomeFogHeight = 2000f, DomeFogWidth = 4000f, DomeSegmentsPerSide = 6, DomeRoundedCap = true,
            DomeTopCenterColor = sky, DomeCylTopColor = sky, DomeCylBottomColor = Color.Lerp(sky, Color.white, 0.5f),
            FogExp = 1f, FogAlphaTopClose = 0.5f, FogAlphaTopFar = 1f, FogAlphaBottomClose = 0.1f, FogAlphaBottomFar = 0.5f,
            MainLightDir = new Vector3(-0.3f, -0.8f, 0.5f), MainLightColor = Color.white, MainLightIntensity = sunIntensity, MainLightShadow = 0.8f,
            AuxLightDir = new Vector3(0.3f, -0.5f, -0.5f), AuxLightColor = Color.gray, AuxLightIntensity = 0.3f, AmbientLightColor = Color.gray,
            WaterMainColor = new Color(0.1f, 0.3f, 0.5f), WaterSpecColor = Color.white, WaterShininess = 0.5f,
            Clouds = clouds, Rain = rain, Snow = -1f, Lightning = lightning, WindForceVector = wind,
        };
    }

    void CreateMenus(Light sun)
    {
        MenusManager m = Menus;
        Transform ui = UI.transform;
        // The paint material made here goes on the aircraft body in CreateAircraft. It starts with
        // the first of the three paint textures.
        m.AircraftMainMaterial = Mat("AircraftPaint");
        m.AircraftMainMaterial.SetFloat("_BlendFactor", 1f);
        m.AircraftMainMaterial.SetFloat("_FresnelPower", 2f);
        m.AircraftTextures = new Texture[] { Tex("PaintWhite"), Tex("PaintRed"), Tex("PaintBlue") };
        m.AircraftMainMaterial.mainTexture = m.AircraftTextures[0];
        m.ButtonSound = Clip("Click", 0.1f);
        m.MenusMusic = Clip("MenusMusic", 120f);
        // Desktop and mobile defaults, plus one named device entry that turns the terrain bumpmap
        // off and sets terrain quality 1.
        m.DesktopDefaults = new MenusManager.DeviceQualityDefaults { Name = "Desktop", Shadows = true, LimitFrameRateAt40 = false };
        m.MobileDefaults = new MenusManager.DeviceQualityDefaults { Name = "Mobile", TerrainQualityLevel = 2 };
        m.MobileDevices = new[] { new MenusManager.DeviceQualityDefaults { Name = "I9100", TerrainBumpmap = false, TerrainQualityLevel = 1 } };

        m.MainMenu = Panel(ui, "MainMenu");
        Label(m.MainMenu.transform, "Title", "Flight Routes");
        // Every main-menu button here sends to the UI root under its own callback.
        Button(m.MainMenu, "Play", UI, "OnPlay");
        Button(m.MainMenu, "FreeFlight", UI, "OnPlayFreeflight");
        Button(m.MainMenu, "Options", UI, "OnOptions");
        Button(m.MainMenu, "Controls", UI, "OnControls");
        Button(m.MainMenu, "DeviceInfo", UI, "OnDeviceInfo");

        m.LevelSelectMenu = Panel(ui, "LevelSelectMenu");
        // Levels 1 to 3 share one callback, OnLevelSelected. Each button gets a LevelButton
        // holding its number label, a lock sprite and three stars that start empty.
        for (int i = 1; i <= 3; i++)
        {
            UIButton button = Button(m.LevelSelectMenu, "Level" + i, UI, "OnLevelSelected");
            LevelButton level = button.gameObject.AddComponent<LevelButton>();
            level.LevelNumber = Label(button.transform, "Number", i.ToString());
            level.Lock = Sprite(button.transform, "Lock", "Lock");
            level.Star1 = Sprite(button.transform, "Star1", LevelButton.StarEmpty);
            level.Star2 = Sprite(button.transform, "Star2", LevelButton.StarEmpty);
            level.Star3 = Sprite(button.transform, "Star3", LevelButton.StarEmpty);
        }
        Button(m.LevelSelectMenu, "Back", UI, "OnBack");

        m.RouteBriefingMenu = Panel(ui, "RouteBriefingMenu");
        // The title keeps a {0} placeholder in its text, and Describe shows it as written until
        // the text is replaced.
        m.RouteBriefingTitle = Label(m.RouteBriefingMenu.transform, "Title", "Route {0}");
        m.RouteInfoLabel = Label(m.RouteBriefingMenu.transform, "Info", "");
        Button(m.RouteBriefingMenu, "StartFlight", UI, "OnStartFlight");
        Button(m.RouteBriefingMenu, "Back", UI, "OnBack");

        m.RouteSummaryMenu = Panel(ui, "RouteSummaryMenu");
        Transform summary = m.RouteSummaryMenu.transform;
        m.RouteSummaryTitle = Label(summary, "Title", "Route {0} Summary");
        m.RouteSummaryLabel = Label(summary, "Result", "");
        m.Star1 = Sprite(summary, "Star1", LevelButton.StarEmpty);
        m.Star2 = Sprite(summary, "Star2", LevelButton.StarEmpty);
        m.Star3 = Sprite(summary, "Star3", LevelButton.StarEmpty);
        // Four captions share one label, separated by newlines; Host.Describe prints them as "Time
        // | Distance | Average speed | Checkpoints".
        Label(summary, "Captions", "Time\nDistance\nAverage speed\nCheckpoints");
        m.RouteSummaryValues = Label(summary, "Values", "");
        m.RouteSummaryAdditional = Label(summary, "Additional", "");
        // Continue is the only summary button kept in a field.
        m.ContinueButton = Button(m.RouteSummaryMenu, "Continue", UI, "OnContinue");
        Button(m.RouteSummaryMenu, "Restart", UI, "OnRestart");
        Button(m.RouteSummaryMenu, "Levels", UI, "OnLevelSelect");
        Button(m.RouteSummaryMenu, "MainMenu", UI, "OnMainMenu");

        m.OptionsMenu = Panel(ui, "OptionsMenu");
        // These controls report to the UI root through the Slider and Checkbox helpers.
        m.SoundVolumeSlider = Slider(m.OptionsMenu, "SoundVolume", "OnSoundVolumeChanged");
        m.MusicVolumeSlider = Slider(m.OptionsMenu, "MusicVolume", "OnMusicVolumeChanged");
        m.FrameRateLimitCheckbox = Checkbox(m.OptionsMenu, "FrameRateLimit", "OnFrameRateLimitChecked");
        m.ShadowsCheckbox = Checkbox(m.OptionsMenu, "Shadows", "OnShadowsChecked");
        m.TerrainBumpmapCheckbox = Checkbox(m.OptionsMenu, "TerrainBumpmap", "OnTerrainBumpmapChecked");
        m.TerrainQualitySlider = Slider(m.OptionsMenu, "TerrainQuality", "OnTerrainQualityChanged");
        Button(m.OptionsMenu, "Back", UI, "OnBack");

        m.ControlsMenu = Panel(ui, "ControlsMenu");
        // Both help labels are made on every platform; Create lists them in HideMoveUIElements
        // with opposite OnMobile flags.
        Label(m.ControlsMenu.transform, "KeysHelp", "W/S throttle, Down/Up nose up/down, Left/Right roll, A/D yaw, G gear, B brakes, Escape pause");
        Label(m.ControlsMenu.transform, "TouchHelp", "Left stick throttle, right stick pitch and roll, bottom stick yaw, GEAR and BRAKES buttons");
        Button(m.ControlsMenu, "Back", UI, "OnBack");

        m.PauseMenu = Panel(ui, "PauseMenu");
        m.RoutePausedTitle = Label(m.PauseMenu.transform, "Title", "Route {0} Paused");
        Button(m.PauseMenu, "Resume", UI, "OnResume");
        Button(m.PauseMenu, "Restart", UI, "OnRestart");
        Button(m.PauseMenu, "MainMenu", UI, "OnMainMenu");

        m.DeviceInfoMenu = Panel(ui, "DeviceInfoMenu");
        m.DeviceInfoLabel = Label(m.DeviceInfoMenu.transform, "Info", "");
        Button(m.DeviceInfoMenu, "Back", UI, "OnBack");

        m.PaintMenu = Panel(ui, "PaintMenu");
        Button(m.PaintMenu, "PrevPaint", UI, "OnPrevPaint");
        Button(m.PaintMenu, "NextPaint", UI, "OnNextPaint");

        // BlackCover sits directly under the UI root, outside any panel, so Host.Describe, which
        // walks panels only, never lists it.
        m.BlackCover = Sprite(ui, "BlackCover", "Black");
        m.BlackCover.color = Color.black;
    }

    void CreateHud()
    {
        FlightParamsIndicators h = Hud;
        // The in-game panel is stored on Menus but holds the HUD widgets assigned to Hud.
        Menus.InGame = Panel(UI.transform, "InGame");
        Transform game = Menus.InGame.transform;
        h.ThrottleLabel = Label(game, "Throttle", "");
        h.AltitudeLabel = Label(game, "Altitude", "");
        h.GroundDistLabel = Label(game, "GroundDist", "");
        h.BrakesLabel = Label(game, "Brakes", "");
        h.GearLabel = Label(game, "Gear", "");
        h.GFactorLabel = Label(game, "GFactor", "");
        // The stall label has its text but starts disabled, so Describe skips it until it is
        // enabled.
        h.StallLabel = Label(game, "Stall", "STALL");
        h.StallLabel.enabled = false;
        h.MessageLabel = Label(game, "Message", "");
        h.WarningMessageLabel = Label(game, "Warning", "");
        Menus.FPSLabel = Label(game, "FrameRate", "");
        h.SpeedDial = Sprite(game, "SpeedDial", "Dial");
        // The needle is a child of the dial, and Describe reports its rotation as "turned N".
        h.SpeedIndicator = Sprite(h.SpeedDial.transform, "SpeedNeedle", "Needle").transform;
        h.ArrowCheckpoint = Sprite(game, "ArrowCheckpoint", "Arrow");
        h.MiniMapIslands = Sprite(game, "MiniMapIslands", "Islands");
        // The mini-map sprites get explicit scales: 200x200 for the islands and 16x16 for the
        // aircraft icon.
        h.MiniMapIslands.transform.localScale = new Vector3(200f, 200f, 1f);
        h.MiniMapIconAircraft = Sprite(game, "MiniMapAircraft", "Plane");
        h.MiniMapIconAircraft.transform.localScale = new Vector3(16f, 16f, 1f);
        h.MiniMapGrid = Obj("MiniMapGrid", game).transform;

        // Each joystick is reached by its given name, for example "drag ThrottleStick 0 1" in
        // Host.
        h.ThrottleJoystick = Joystick(game, "ThrottleStick", "OnThrottleStick");
        h.RollPitchJoystick = Joystick(game, "RollPitchStick", "OnRollPitchStick");
        h.YawJoystick = Joystick(game, "YawStick", "OnYawStick");
        // A named switch object holds the button and a sibling Switch sprite with an empty sprite
        // name. The button gets no target, and the field keeps its UIButtonMessage.
        h.GearButton = Button(Obj("GearSwitch", game).transform, "GearButton", null, "OnGearButton").GetComponent<UIButtonMessage>();
        h.GearButtonLabel = Label(h.GearButton.transform, "Label", "GEAR");
        h.m_gearSwitch = Sprite(h.GearButton.transform.parent, "Switch", "");
        h.BrakesButton = Button(Obj("BrakesSwitch", game).transform, "BrakesButton", null, "OnBrakesButton").GetComponent<UIButtonMessage>();
        h.BrakesButtonLabel = Label(h.BrakesButton.transform, "Label", "BRAKES");
        h.m_airBrakes = Sprite(h.BrakesButton.transform.parent, "Switch", "");
        h.CamTrackButton = Button(Menus.InGame, "CamTrack", UI, "OnCamTrack");
        h.CamTrackLabel = Label(h.CamTrackButton.transform, "Label", "TRACK");
        Button(Menus.InGame, "Pause", UI, "OnPauseMenu");

        // Rows follow the tutorial steps. Column 0 is keyboard text and column 1 is touch text;
        // null means the touch box reuses column 0.
        string[,] tips =
        {
            { "Welcome! This tutorial shows how to take off, fly the route and land.", null },
            { "Hold W to raise the throttle to 100%.", "Push the throttle stick up to raise the throttle to 100%." },
            { "Above 90 km/h hold Down to lift the nose and take off.", "Above 90 km/h drag the right stick down to lift the nose and take off." },
            { "Press G to raise the gear.", "Tap GEAR to raise the gear." },
            { "Fly through the checkpoints; the arrow points to the next one.", null },
            { "One checkpoint left: hold S to bring the throttle to 0.", "One checkpoint left: pull the throttle stick down to 0." },
            { "Press G to lower the gear for landing.", "Tap GEAR to lower the gear for landing." },
            { "Touch down in the marked area and press B to brake until you stop.", "Touch down in the marked area and tap BRAKES until you stop." },
        };
        // Two full sequences are built, TipKeys0 to 7 and TipTouch0 to 7, all under the in-game
        // panel.
        h.TutorialDesktop = TutorialSequence(game, tips, 0, "TipKeys");
        h.TutorialMobiles = TutorialSequence(game, tips, 1, "TipTouch");
    }

    /// <summary>
    /// A joystick is a base with a pad sprite and a child AxJoystick carrying a thumb sprite. The
    /// AxJoystick object keeps the given name and the base gets "Base" appended.
    /// </summary>
    AxJoystick Joystick(Transform parent, string name, string functionName)
    {
        GameObject stickBase = Obj(name + "Base", parent);
        Sprite(stickBase.transform, name + "Pad", "JoystickPad");
        AxJoystick stick = Obj(name, stickBase.transform).AddComponent<AxJoystick>();
        stick.functionName = functionName;
        stick.thumb = Sprite(stick.transform, "Thumb", "JoystickThumb").transform;
        return stick;
    }

    // One box per Tutorial.TutorialSteps value, in order.
    ActiveTutorial TutorialSequence(Transform parent, string[,] tips, int column, string prefix)
    {
        // C is a short builder for one condition.
        var C = new System.Func<ActiveTutorial.ConditionType, ActiveTutorial.ComparisonType, int, ActiveTutorial.Condition>(
            (type, comp, value) => new ActiveTutorial.Condition { Type = type, Comp = comp, Value = value });
        // No box has enter conditions, so all boxes share one empty array.
        var none = new ActiveTutorial.Condition[0];
        // Row i here matches tips row i. For example, step 1 ends at throttle 100% or more, step 2
        // at more than 10 m above ground, and step 7 below 2 km/h.
        ActiveTutorial.Condition[][] exits =
        {
            new[] { C(ActiveTutorial.ConditionType.Button, ActiveTutorial.ComparisonType.Equal, 0) },
            new[] { C(ActiveTutorial.ConditionType.Throttle_percent, ActiveTutorial.ComparisonType.BiggerEqual, 100) },
            new[] { C(ActiveTutorial.ConditionType.GndDist_m, ActiveTutorial.ComparisonType.Bigger, 10) },
            new[] { C(ActiveTutorial.ConditionType.Gear_0_1, ActiveTutorial.ComparisonType.Equal, 0) },
            // Held until one checkpoint is left, when the tutorial moves to ThrottleToZero.
            new[] { C(ActiveTutorial.ConditionType.Checkpoint_idx, ActiveTutorial.ComparisonType.Smaller, -2) },
            new[] { C(ActiveTutorial.ConditionType.Throttle_percent, ActiveTutorial.ComparisonType.SmallerEqual, 0) },
            new[] { C(ActiveTutorial.ConditionType.Gear_0_1, ActiveTutorial.ComparisonType.Equal, 1) },
            new[] { C(ActiveTutorial.ConditionType.Speed_kmh, ActiveTutorial.ComparisonType.Smaller, 2) },
        };
        // The box count follows exits, so tips needs at least that many rows.
        var tutorial = new ActiveTutorial { SequenceBoxes = new ActiveTutorial.TutorialBox[exits.Length] };
        for (int i = 0; i < exits.Length; i++)
        {
            GameObject box = Obj(prefix + i, parent);
            // With ??, rows 0 and 4 show the column-0 text in both sequences.
            Label(box.transform, "Text", tips[i, column] ?? tips[i, 0]);
            // Only the first box gets Continue and Skip buttons, both sending to the UI root.
            if (i == 0)
            {
                Button(box.transform, "TutorialContinue", UI, "OnContinueTutorial");
                Button(box.transform, "TutorialSkip", UI, "OnSkipTutorial");
            }
            // Every box starts inactive, so Describe shows none of them until one is activated.
            box.SetActive(false);
            tutorial.SequenceBoxes[i] = new ActiveTutorial.TutorialBox { MessageBox = box, EnterConditions = none, ExitConditions = exits[i] };
        }
        return tutorial;
    }

    void CreateRoutes()
    {
        GameObject routesObj = Obj("FlightRoutes");
        RoutesManager = routesObj.AddComponent<FlightRoutesManager>();
        FlightRoutesManager rm = RoutesManager;
        // All four route callbacks go to the UI root.
        rm.EventReceiver = UI;
        rm.CallbackCheckpoint = "OnCheckpoint";
        rm.CallbackLanded = "OnLanded";
        rm.CallbackEnded = "OnRouteEnded";
        rm.CallbackAfterCrash = "OnCrashed";
        rm.CheckpointClip = Clip("Checkpoint", 1f);
        rm.CheckpointMissedClip = Clip("CheckpointMissed", 1f);
        rm.LandedClip = Clip("Landed", 2f);
        // Checkpoints sit higher above the runway than this, so only flying through collects them.
        rm.CheckpointsRadius = 20f;
        var checkpointMat = Mat("Checkpoint");
        var areaMat = Mat("LandingArea");
        // Three routes, each on its own runway line at x 0, 300 and -300, with weather ids 1, 14
        // and 12.
        rm.Routes = new[]
        {
            Route(routesObj.transform, "Route01", 1, 0f, new[] { new Vector3(0f, 30f, 600f), new Vector3(0f, 40f, 1200f), new Vector3(0f, 30f, 1800f) }, checkpointMat, areaMat),
            Route(routesObj.transform, "Route02", 14, 300f, new[] { new Vector3(300f, 30f, 700f), new Vector3(300f, 30f, 1500f) }, checkpointMat, areaMat),
            Route(routesObj.transform, "Route03", 12, -300f, new[] { new Vector3(-300f, 30f, 800f), new Vector3(-300f, 40f, 1600f) }, checkpointMat, areaMat),
        };
    }

    // A route along +z from a runway start at x, to a landing area further down the same runway.
    static FlightRoute Route(Transform parent, string name, int weatherId, float x, Vector3[] checkpoints, Material checkpointMat, Material areaMat)
    {
        GameObject go = Obj(name, parent);
        var route = go.AddComponent<FlightRoute>();
        route.BriefingText = "Fly!";
        // The id must match one of the presets built in CreateWorld.
        route.TimeWeatherId = weatherId;
        route.MusicClip = Clip(name + "Music", 120f);
        // The route object sits at the world origin, so these local positions are world positions;
        // Start at y 2 is on the island surface.
        Obj("Start", go.transform, new Vector3(x, 2f, 0f));
        // The camera start is 10 to the side, 8 up and 25 behind the start point.
        Obj("CamPosStart", go.transform, new Vector3(x + 10f, 8f, -25f));
        for (int i = 0; i < checkpoints.Length; i++)
        {
            // Names count from 1 but Id counts from 0, so Checkpoint1 has Id 0.
            GameObject checkpoint = Obj("Checkpoint" + (i + 1), go.transform, checkpoints[i]);
            checkpoint.AddComponent<FlightCheckpoint>().Id = i;
            Rend(Obj("Ring", checkpoint.transform), checkpointMat);
        }
        // With corners at local (-30,0,0) and (30,0,800), the area spans x-30 to x+30 and z 2300
        // to 3100, inside the island's z range up to 4500.
        GameObject areaObj = Obj("LandingArea", go.transform, new Vector3(x, 2f, 2300f));
        var area = areaObj.AddComponent<LandingArea>();
        area.CornerFL = Obj("CornerFL", areaObj.transform, new Vector3(-30f, 0f, 0f)).transform;
        area.CornerBR = Obj("CornerBR", areaObj.transform, new Vector3(30f, 0f, 800f)).transform;
        Rend(Obj("Marker", areaObj.transform), areaMat);
        return route;
    }

    void CreateAircraft()
    {
        GameObject p = Obj("Cessna");
        p.layer = AircraftLayer;
        // The box is 2.5 high with its center at 1.25, so it spans y 0 to 2.5 from the root; at
        // Start (y 2) its bottom rests on the island top.
        Box(p, new Vector3(0f, 1.25f, 0f), new Vector3(11f, 2.5f, 8f));
        var controller = p.AddComponent<AircraftController>();
        // Receivers are built with callback names only; their objects are filled on the spawned
        // aircraft below.
        controller.WarningReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "OnDisplayWarningMessage" } };
        p.AddComponent<AircraftUserInput>();
        p.AddComponent<AircraftSounds>();
        var lighting = p.AddComponent<AircraftSpecialLighting>();
        Obj("CamPivot", p.transform, new Vector3(0f, 2f, 0f));
        lighting.BodyAircraft = Rend(Obj("Body", p.transform), Menus.AircraftMainMaterial);
        var glass = Mat("Glass");
        Rend(Obj("Glass", p.transform), glass);
        // The body uses the shared paint material, and glass is listed separately as another
        // material.
        lighting.OtherAircraftMaterials = new[] { glass };
        lighting.SpotLight = Obj("SpotLight", p.transform, new Vector3(0f, 1f, 4f)).AddComponent<Light>();
        // The spot light starts off.
        lighting.SpotLight.enabled = false;
        lighting.TunnelEventReceivers = new[] { new Useful.EventReceivers { CallbackFunction = "OnInsideStructure" } };
        Engine.MakePrefab(p);
        AircraftPrefab = p;
        Menus.AircraftPrefab = p;

        Transform start = RoutesManager.Routes[0].transform.FindChild("Start");
        // The aircraft spawns at route 0's Start with its rotation. It is renamed because
        // Instantiate appends "(Clone)" to the name.
        Aircraft = (GameObject)Object.Instantiate(p, start.position, start.rotation);
        Aircraft.name = "Cessna";
        // Warnings go to the UI root and tunnel events go to the weather object, set on the
        // spawned aircraft's components.
        Aircraft.GetComponent<AircraftController>().WarningReceivers[0].ReceiverObject = UI;
        Aircraft.GetComponent<AircraftSpecialLighting>().TunnelEventReceivers[0].ReceiverObject = Weather;
    }
}
