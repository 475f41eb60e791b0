/*
 * Runs the game's menus and the flight session around them. It keeps a stack of UI panels, loads
 * and saves options and route progress in PlayerPrefs, and replaces the aircraft whenever a route
 * starts or the game goes back to the main menu. The On... handlers change panels through GoToMenu
 * or start the ResetAircraftForNewRoute coroutine, which destroys the aircraft, selects a route,
 * spawns a new aircraft and then sets fadeOutTime. Update reads that timer to fade the black cover
 * and switch the music, measures the frame rate, and maps Escape to pause, return or quit. Pausing
 * sets Time.timeScale to 0, so fixed-time waits depend on EnableDisableGame having set it back to
 * 1.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class MenusManager : MonoBehaviour
{
    public GameObject AircraftPrefab;
    /// <summary>
    /// The paint handlers cycle this shared material's mainTexture through AircraftTextures, so
    /// every renderer that uses the material changes along with it.
    /// </summary>
    public Material AircraftMainMaterial;
    public Texture[] AircraftTextures;
	public bool TestMouseTouch;
	
	public UIPanel InGame;
    public UIPanel MainMenu;
    public UIPanel LevelSelectMenu;
    public UIPanel RouteBriefingMenu;
    public UIPanel RouteSummaryMenu;
    public UIPanel OptionsMenu;
    public UIPanel ControlsMenu;
    public UIPanel PauseMenu;
    public UIPanel DeviceInfoMenu;
    public UIPanel PaintMenu;

    public UISprite BlackCover;
    public UISlider SoundVolumeSlider;
    public UISlider MusicVolumeSlider;
    public UICheckbox FrameRateLimitCheckbox;
    public UICheckbox ShadowsCheckbox;
    public UICheckbox TerrainBumpmapCheckbox;
    public UISlider TerrainQualitySlider;
    public int NumTerrainQualityLevels = 4;

    public UILabel RouteBriefingTitle;
    public UILabel RouteInfoLabel;
    public UILabel RoutePausedTitle;
    public UILabel RouteSummaryTitle;
    public UILabel RouteSummaryLabel;
    public UILabel RouteSummaryValues;
    public UILabel RouteSummaryAdditional;
	public UIButton ContinueButton;
	public UISprite Star1;
	public UISprite Star2;
	public UISprite Star3;

    public UILabel FPSLabel;
    public UILabel DeviceInfoLabel;
	
	/// <summary>
	/// Two alternatives: Start activates exactly one of entries 0 and 1, depending on the device
	/// model, so the array needs at least two entries.
	/// </summary>
	public GameObject[] m_water;

    [System.Serializable]
    public class TerrainQualityData
    {
        /// <summary>
        /// These suffixes and the quality level build Resources paths of the form Name_level_Bump
        /// or Name_level_Diffuse in LoadAndSetNewMaterials.
        /// </summary>
        public static readonly string BumpSuffix = "Bump";
        public static readonly string DiffuseSuffix = "Diffuse";

        /// <summary>
        /// Resources path prefix for this group's terrain materials; each loaded material is
        /// assigned to every object in Terrains.
        /// </summary>
        public string Name;
        public GameObject[] Terrains;
    }

    [System.Serializable]
    public class DeviceQualityDefaults
    {
        public string Name;
        public bool Shadows;
        public bool LimitFrameRateAt40 = true;
        public bool TerrainBumpmap = true;
        /// <summary>
        /// Start divides this level by NumTerrainQualityLevels to get the slider value, so level 3
        /// of 4 puts the slider at 0.75.
        /// </summary>
        [Range(1, 4)]
        public int TerrainQualityLevel = 4;
    }

    [System.Serializable]
    public class PlatformSpecificUI
    {
        public GameObject UIElement;
        /// <summary>
        /// Zero means hide the element; any other value becomes the element's local Y position.
        /// </summary>
        public float HideOrMoveY;
        public bool OnMobile = true;

        /// <summary>
        /// Acts only when the current control mode matches OnMobile, so the same entry can target
        /// either touch or non-touch builds by flipping that flag.
        /// </summary>
        public void Process()
        {
#pragma warning disable 162
            if (Useful.UseTouchControls == OnMobile)
            {
                if (HideOrMoveY == 0)
                {
                    UIElement.SetActive(false);
                }
                else
                {
                    Useful.ChangeTransformLocalPos(UIElement.transform, Useful.ElemName.Y, HideOrMoveY);
                }
            }
#pragma warning restore 162
        }
    }
	

    public PlatformSpecificUI[] HideMoveUIElements;

    public AudioClip ButtonSound;
    public AudioClip MenusMusic;

    public TerrainQualityData[] TerrainQualData;
    public Light MainLight;

    public Collider WaterCollider;
    public WaterplaneFollow WaterFollow;

    public DeviceQualityDefaults DesktopDefaults;
    public DeviceQualityDefaults MobileDefaults;
    public DeviceQualityDefaults[] MobileDevices;

    public bool AllLevelsUnlocked;

    AircraftUserInput aircraftInput;
    FlightRoutesManager routesManager;
    FlightParamsIndicators inGameIndicators;
    TimeWeatherManager timeWeatherMng;

    LevelButton[] levelButtons;

    /// <summary>
    /// Stack of open panels, with the visible one at Last; GoToMenu is the only code that pushes,
    /// pops or clears it.
    /// </summary>
    LinkedList<UIPanel> crtMenuSequence;

    /// <summary>
    /// Length in seconds of the window over which Update averages the frame rate.
    /// </summary>
    float updateRateInv = 0.25f;

    static readonly string WarningTextColor = "[FFB400]";

    static readonly string RouteKey = "Route";
    static readonly string SoundVolKey = "SoundVolume";
    static readonly string MusicVolKey = "MusicVolume";
    static readonly string FrameRateLimitKey = "FPSLimit";
    static readonly string ShadowsKey = "Shadows";
    static readonly string TerrainBumpmapKey = "TerrainBumpmap";
    static readonly string TerrainQualityKey = "TerrainQuality";

    SmoothFollow camFollow;
    Transform camPivot;
    bool camTrackCheckpoints;

    /// <summary>
    /// Format strings read from the title labels in Start, each with a {0} slot for the route
    /// number or "Free".
    /// </summary>
    string baseTitleBriefing, baseTitlePaused, baseTitleSummary;

    int frameCount;
    float timePile;
    float fps;

    /// <summary>
    /// Set only around the first bumpmap call in Start, so that call saves its pref without loading
    /// materials.
    /// </summary>
    bool dontLoadNewMaterials;
    /// <summary>
    /// One flag per option handler, indices 0 to 5: sound, music, frame limit, shadows, bumpmap and
    /// terrain quality. Each flag makes the next call of its handler return without applying or
    /// saving anything.
    /// </summary>
    bool[] dontExecOptionsFirstTime;

    /// <summary>
    /// True while ResetAircraftForNewRoute is rebuilding the aircraft; Update ignores Escape while
    /// it is set.
    /// </summary>
    bool frozenInput;

    AudioSource audioSrc, musicSrc;
    /// <summary>
    /// Seconds left in the fade from black; Update counts it down and finishes the fade when it
    /// reaches zero.
    /// </summary>
    float fadeOutTime;

    /// <summary>
    /// Reused for the device info text and the route summary values; it is emptied before each use.
    /// </summary>
    StringBuilder stringBuilder;
	
	void Awake()
	{
		// Set in Awake so the flag is already in place when Start runs PlatformSpecificUI.Process
		// for each entry.
		Useful.UseTouchControls = TestMouseTouch || !Useful.IsDesktopApp;
	}

    void Start()
    {
        aircraftInput = FindObjectOfType<AircraftUserInput>();
        routesManager = FindObjectOfType<FlightRoutesManager>();
        // Unlike the other references, this is looked up on this same GameObject rather than
        // anywhere in the scene.
        inGameIndicators = (GetComponent(typeof(FlightParamsIndicators)) as FlightParamsIndicators);
        timeWeatherMng = FindObjectOfType(typeof(TimeWeatherManager)) as TimeWeatherManager;

        crtMenuSequence = new LinkedList<UIPanel>();

        camFollow = Camera.main.GetComponent(typeof(SmoothFollow)) as SmoothFollow;
        if (camFollow != null)
        {
            camPivot = camFollow.Target;
        }

        // Starts paused, with time scale 0 and aircraft input suspended, while the camera orbits
        // the aircraft behind the menus.
        EnableDisableGame(false, true);
        EnableDisableAutoRotateAroundAircraft(true);

        if (timeWeatherMng != null)
        {
            timeWeatherMng.ApplyPreset(1, Camera.main.transform.position);
        }

        // Resets the panel stack to the main menu alone; the SetActive calls below then hide every
        // other panel, while the paint panel is shown.
        GoToMenu(MainMenu, true);
        InGame.gameObject.SetActive(false);
        LevelSelectMenu.gameObject.SetActive(false);
        RouteBriefingMenu.gameObject.SetActive(false);
        RouteSummaryMenu.gameObject.SetActive(false);
        OptionsMenu.gameObject.SetActive(false);
        ControlsMenu.gameObject.SetActive(false);
        PauseMenu.gameObject.SetActive(false);
        DeviceInfoMenu.gameObject.SetActive(false);
		PaintMenu.gameObject.SetActive(true);
        BlackCover.gameObject.SetActive(false);

        // The water follower's collider is switched off here; during routes,
        // EnableDisableAfterRouteOver switches WaterCollider on and off.
        if (WaterFollow != null && WaterFollow.collider != null)
        {
            WaterFollow.collider.enabled = false;
        }

        // Start calls each option handler directly while dontExecOptionsFirstTime is still null,
        // so those calls always apply and save their values.
        SoundVolumeSlider.sliderValue = PlayerPrefs.GetFloat(SoundVolKey, 0.5f);
        OnSoundVolumeChanged(SoundVolumeSlider.sliderValue);

        MusicVolumeSlider.sliderValue = PlayerPrefs.GetFloat(MusicVolKey, 0.25f);
        OnMusicVolumeChanged(MusicVolumeSlider.sliderValue);

        baseTitleBriefing = RouteBriefingTitle.text;
        baseTitlePaused = RoutePausedTitle.text;
        baseTitleSummary = RouteSummaryTitle.text;

        foreach (PlatformSpecificUI uiData in HideMoveUIElements)
        {
            uiData.Process();
        }

        // If a key named "FrameRateLimit" exists, it is deleted along with the four graphics keys,
        // so the device defaults branch below runs.
        if (PlayerPrefs.HasKey("FrameRateLimit"))
        {
            PlayerPrefs.DeleteKey("FrameRateLimit");

            PlayerPrefs.DeleteKey(FrameRateLimitKey);
            PlayerPrefs.DeleteKey(ShadowsKey);
            PlayerPrefs.DeleteKey(TerrainBumpmapKey);
            PlayerPrefs.DeleteKey(TerrainQualityKey);
        }
		
		string s_device = SystemInfo.deviceModel;
		Debug.Log ("DEVICE MODEL= " + s_device);
		
		// Chooses between the two water objects by checking whether the device model contains this
		// hard-coded marker.
		if (s_device.Contains("I9100")) {
			Debug.Log ("Contains");
			m_water[0].SetActive (true);
			m_water[1].SetActive (false);
		}
		else {
			Debug.Log ("!Contains");
			m_water[0].SetActive (false);
			m_water[1].SetActive (true);
		}

        // The four graphics keys are written together by the handlers, so checking one of them
        // decides whether saved values or defaults are used.
        if (PlayerPrefs.HasKey(FrameRateLimitKey))
        {
            FrameRateLimitCheckbox.isChecked = PlayerPrefs.GetInt(FrameRateLimitKey) > 0;
            ShadowsCheckbox.isChecked = PlayerPrefs.GetInt(ShadowsKey) > 0;
            TerrainBumpmapCheckbox.isChecked = PlayerPrefs.GetInt(TerrainBumpmapKey) > 0;
            // A stored level of 2 with 4 levels gives a slider value of 0.5; if the key is
            // missing, the level defaults to the maximum, which gives 1.
            TerrainQualitySlider.sliderValue = (float)PlayerPrefs.GetInt(TerrainQualityKey, NumTerrainQualityLevels) / NumTerrainQualityLevels;
        }
        else
        {
            DeviceQualityDefaults defaults = null;
            if (Useful.IsDesktopApp)
            {
                defaults = DesktopDefaults;
            }
            else
            {
                string deviceModel = SystemInfo.deviceModel;
                Debug.Log(deviceModel);
                // The first entry whose Name is a substring of the device model wins; if none
                // matches, MobileDefaults is used.
                foreach (DeviceQualityDefaults defs in MobileDevices)
                {
                    if (deviceModel.Contains(defs.Name))
                    {
                        defaults = defs;
                        break;
                    }
                }

                if (defaults == null)
                {
                    defaults = MobileDefaults;
                }
            }

            FrameRateLimitCheckbox.isChecked = defaults.LimitFrameRateAt40;
            ShadowsCheckbox.isChecked = defaults.Shadows;
            TerrainBumpmapCheckbox.isChecked = defaults.TerrainBumpmap;
            TerrainQualitySlider.sliderValue = (float)defaults.TerrainQualityLevel / NumTerrainQualityLevels;
        }

        OnFrameRateLimitChecked(FrameRateLimitCheckbox.isChecked);
        OnShadowsChecked(ShadowsCheckbox.isChecked);
        // The bumpmap handler only saves its pref here. OnTerrainQualityChanged then reads that
        // pref and loads the materials once, so the order of these calls matters.
        dontLoadNewMaterials = true;
        OnTerrainBumpmapChecked(TerrainBumpmapCheckbox.isChecked);
        dontLoadNewMaterials = false;
        OnTerrainQualityChanged(TerrainQualitySlider.sliderValue);

        // Set after the direct calls above, so the next call of each handler is skipped, whatever
        // triggers it.
        dontExecOptionsFirstTime = new bool[] { true, true, true, true, true, true };

        stringBuilder = new StringBuilder();
        stringBuilder.Append("[00FF00]OS: [FFFFFF]");
        stringBuilder.Append(SystemInfo.operatingSystem);
        stringBuilder.Append("\n[00FF00]Device Model: [FFFFFF]");
        stringBuilder.Append(SystemInfo.deviceModel);
        stringBuilder.Append("\n[00FF00]Graphics Device Name: [FFFFFF]");
        stringBuilder.Append(SystemInfo.graphicsDeviceName);
        stringBuilder.Append("\n[00FF00]Graphics Device Vendor: [FFFFFF]");
        stringBuilder.Append(SystemInfo.graphicsDeviceVendor);
        stringBuilder.Append("\n[00FF00]Graphics Device Version: [FFFFFF]");
        stringBuilder.Append(SystemInfo.graphicsDeviceVersion);
        stringBuilder.Append("\n[00FF00]Graphics Device Memory: [FFFFFF]");
        stringBuilder.Append(SystemInfo.graphicsMemorySize);
        stringBuilder.Append("\n[00FF00]Graphics Device Pixel Fillrate: [FFFFFF]");
        stringBuilder.Append(SystemInfo.graphicsPixelFillrate);
        stringBuilder.Append("\n[00FF00]Graphics Device Shader Level: [FFFFFF]");
        stringBuilder.Append(SystemInfo.graphicsShaderLevel);
        stringBuilder.Append("\n[00FF00]Max Texture Size: [FFFFFF]");
        stringBuilder.Append(SystemInfo.maxTextureSize);
        stringBuilder.Append("\n[00FF00]Processor Count: [FFFFFF]");
        stringBuilder.Append(SystemInfo.processorCount);
        stringBuilder.Append("\n[00FF00]Processor Type: [FFFFFF]");
        stringBuilder.Append(SystemInfo.processorType);
        stringBuilder.Append("\n[00FF00]System Memory: [FFFFFF]");
        stringBuilder.Append(SystemInfo.systemMemorySize);
        DeviceInfoLabel.text = stringBuilder.ToString();
        // Clears the builder so OnRouteEnded can reuse it.
        stringBuilder.Remove(0, stringBuilder.Length);

        AudioListener.volume = 1f;
        // This source plays button clicks through ClickButtonSound; until it exists, clicks are
        // silent.
        audioSrc = gameObject.AddComponent<AudioSource>();
        musicSrc = Useful.AddMusicSource(gameObject, MenusMusic, 1f);
        if (MenusMusic != null)
        {
            musicSrc.Play();
        }
    }

    void Update()
    {      
        // Every timer in Update advances by this value: the FPS window and the fade.
        float dt = Useful.RealDT;

        UIPanel menu = null;
        if (crtMenuSequence.Last != null)
        {
            menu = crtMenuSequence.Last.Value;
            if (menu.gameObject.activeSelf)
            {
                if (menu == InGame)
                {
                    if (!frozenInput && Input.GetKeyDown(KeyCode.Escape))
                    {
                        OnPauseMenu();
                    }
                }
                else
                {
                    // Sets every non-game panel's X to minus a quarter of the virtual screen
                    // width. With a manual height of 720 on a 16:9 screen, the width is 1280 and X
                    // becomes -320.
                    var screenRatio = (float)Screen.width / Screen.height;
                    int manualHeight = UIRoot.list[0].manualHeight;
                    float manualWidth = manualHeight * screenRatio;
                    Useful.ChangeTransformLocalPos(menu.transform, Useful.ElemName.X, -manualWidth * 0.25f);

                    if (!frozenInput && Input.GetKeyDown(KeyCode.Escape))
                    {
                        // From any other menu, Escape goes through OnMainMenu, which also rebuilds
                        // the aircraft; on the main menu it quits, but only on Android and the
                        // Windows player.
                        if (menu != MainMenu)
                        {
                            OnMainMenu();
                        }
                        else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.WindowsPlayer)
                        {
                            Application.Quit();
                        }
                    }
                }
            }
        }

        ++frameCount;
        timePile += dt;
        // Averages over at least 0.25 s. For example, 15 frames over 0.26 s gives about 57.7 FPS,
        // and 0.01 s carries over into the next window.
        if (timePile > updateRateInv)
        {
            fps = frameCount / timePile;
            timePile -= updateRateInv;
            frameCount = 0;
        }
        FPSLabel.text = string.Format("FPS: {0:F0}", fps);

        // Counts down from the 1 set by ResetAircraftForNewRoute. Cover alpha equals the time
        // left, and music volume is 1-(1-f)^2, so at f=0.5 the alpha is 0.5 and the volume is
        // 0.75.
        if (fadeOutTime > 0)
        {
            fadeOutTime -= dt;
            var f = fadeOutTime;
            if (f <= 0)
            {
                BlackCover.alpha = 0;
                BlackCover.gameObject.SetActive(false);

                musicSrc.Stop();
                AudioClip ac;
                // When the fade ends, the menu route gets the menu music and any other route gets
                // its own clip. A null clip leaves the music stopped.
                if (routesManager.IdxCrtRoute == FlightRoutesManager.IdxMainMenuRoute)
                {
                    ac = MenusMusic;
                }
                else
                {
                    ac = routesManager.GetCrtRouteMusicClip();
                }
                if (ac != null)
                {
                    musicSrc.clip = ac;
                    Useful.ChangeSoundSourceVolumeSelf(musicSrc, 1f);
                    musicSrc.PlayDelayed(0.1f);
                }
            }
            else
            {
                BlackCover.alpha = f;
                Useful.ChangeSoundSourceVolumeSelf(musicSrc, 1f - (1f - f) * (1f - f));
            }
        }
    }

    /// <summary>
    /// Enabling always resets the panel stack to the game panel or the main menu; disabling leaves
    /// the panels as they are and only freezes time and input.
    /// </summary>
    void EnableDisableGame(bool enable, bool goToInGameMenu = true)
    {
        if (enable)
        {
            GoToMenu(goToInGameMenu ? InGame : MainMenu, true);
            if (aircraftInput != null)
            {
                aircraftInput.Suspended = false;
            }
            Time.timeScale = 1f;
        }
        else
        {
            if (aircraftInput != null)
            {
                aircraftInput.Suspended = true;
            }
            Time.timeScale = 0f;
        }
    }

    /// <summary>
    /// Toggles only UIButtonMessage components under the panel, which stops clicks while the
    /// aircraft is being rebuilt.
    /// </summary>
    void EnableDisableButtons(UIPanel menu, bool enable)
    {
        UIButtonMessage[] buttons = menu.GetComponentsInChildren<UIButtonMessage>();
        foreach (UIButtonMessage b in buttons)
        {
            b.enabled = enable;
        }
    }

    /// <summary>
    /// Disabling, as on a crash, detaches the camera target and the water collider. Enabling
    /// reattaches the target to camPivot, which must already point at the current aircraft. The
    /// water is reset in both cases.
    /// </summary>
    void EnableDisableAfterRouteOver(bool enable, bool autoRotateAroundAircraft = false)
    {
        if (camFollow != null)
        {
            camFollow.Target = enable ? camPivot : null;
            camFollow.AutoRotateAroundTarget = autoRotateAroundAircraft;
        }

        if (WaterCollider != null)
        {
            WaterCollider.enabled = enable;
        }

        if (WaterFollow != null)
        {
            WaterFollow.ResetPosition();
        }
    }

    void EnableDisableAutoRotateAroundAircraft(bool enable)
    {
        if (camFollow != null)
        {
            camFollow.AutoRotateAroundTarget = enable;
        }  
    }

    /// <summary>
    /// The flag is stored before the camera null check, so the setting and the label color still
    /// change when there is no follow camera.
    /// </summary>
    void EnableDisableCamTrackCheckpoints(bool enable)
    {
        camTrackCheckpoints = enable;
        inGameIndicators.ChangeCamTrackLabelColor(enable);
        if (camFollow == null)
        {
            return;
        }

        if (enable)
        {
            camFollow.SetTrackOther(routesManager.CrtTrackingPosition);
        }
        else
        {
            camFollow.SetTrackOther(null);
        }
    }

    /// <summary>
    /// Called after each checkpoint so the camera, if tracking is on, moves on to the route's new
    /// tracking position.
    /// </summary>
    void TrackOtherCheckpoint()
    {
        if (camTrackCheckpoints && camFollow != null)
        {
            camFollow.SetTrackOther(routesManager.CrtTrackingPosition);
        }
    }

    /// <summary>
    /// With no menu given, it goes back to the previous panel, or resets to the main menu if there
    /// is none; this needs a non-empty stack, because it reads Last.Previous. Going to a panel
    /// already in the stack pops and hides everything above it. Going to a new panel hides the
    /// current top and pushes the new one. A reset hides only the top, clears the stack and pushes
    /// the new panel.
    /// </summary>
    void GoToMenu(UIPanel menu = null, bool reset = false)
    {
        LinkedListNode<UIPanel> nextNode;

        if (menu == null)
        {
            nextNode = crtMenuSequence.Last.Previous;
            if (nextNode != null)
            {
                menu = nextNode.Value;
            }
            else
            {
                menu = MainMenu;
                reset = true;
            }
        }

        if (!reset)
        {
            nextNode = crtMenuSequence.Find(menu);
            if (nextNode != null)
            {
                LinkedListNode<UIPanel> nodeToRemove = crtMenuSequence.Last;
                // For a stack [Main, Options, Controls], going to Main hides and removes Controls
                // and then Options, and leaves Main as the top.
                while (nodeToRemove != nextNode && nodeToRemove != null)
                {
                    nodeToRemove.Value.gameObject.SetActive(false);
                    crtMenuSequence.RemoveLast();
                    nodeToRemove = crtMenuSequence.Last;
                }
            }
            else
            {
                nextNode = crtMenuSequence.Last;
                if (nextNode != null)
                {
                    nextNode.Value.gameObject.SetActive(false);
                }
                crtMenuSequence.AddLast(menu);
            }
        }
        else
        {
            if (crtMenuSequence.Count > 0)
            {
                crtMenuSequence.Last.Value.gameObject.SetActive(false);
                crtMenuSequence.Clear();
            }
            crtMenuSequence.AddLast(menu);
        }

        menu.gameObject.SetActive(true);
    }

    /// <summary>
    /// The buttons are collected, sorted and given their statuses only on the first call; after
    /// that, OnRouteEnded keeps their statuses up to date.
    /// </summary>
    void OpenLevelSelectMenu(bool reset)
    {
        GoToMenu(LevelSelectMenu, reset);

        if (levelButtons == null)
        {
            levelButtons = LevelSelectMenu.GetComponentsInChildren<LevelButton>();
            // Sorting by IdxLevel lines array index i up with the progress key Route+i read below.
            System.Array.Sort(levelButtons, (lb1, lb2) => { return lb1.IdxLevel < lb2.IdxLevel ? -1 : 1; });

            for (int i = 0, levelButtonsLen = levelButtons.Length, numRoutes = routesManager.Routes.Length; i < levelButtonsLen; ++i)
            {
                string playerPrefKey = RouteKey + i.ToString();
                if (!PlayerPrefs.HasKey(playerPrefKey))
                {
                    // With no saved entry, the status is 0 if AllLevelsUnlocked is set and a route
                    // exists at i, and -1 otherwise; a saved entry holds the best star count.
                    levelButtons[i].SetStatus(AllLevelsUnlocked && i < numRoutes ? 0 : -1);
                }
                else
                {
                    levelButtons[i].SetStatus(PlayerPrefs.GetInt(playerPrefKey));
                }
            }
        }
    }

    /// <summary>
    /// A negative index keeps the current route. The title shows the 1-based number with two
    /// digits, so route index 4 shows "05".
    /// </summary>
    void OpenRouteBriefingMenu(int idxRoute, bool reset = false)
    {
        if (idxRoute >= 0)
        {
            routesManager.IdxCrtRoute = idxRoute;
        }

        RouteBriefingTitle.text = string.Format(baseTitleBriefing, (routesManager.IdxCrtRoute + 1).ToString("00"));
        RouteInfoLabel.text = routesManager.GetRouteInfo(idxRoute);
        GoToMenu(RouteBriefingMenu, reset);
    }

    IEnumerator ResetAircraftForNewRoute(bool inGamePlay)
    {
        // This also sets timeScale to 1. Without that, Time.fixedTime would not advance and the
        // fixed-update waits below would never end.
        EnableDisableGame(true, inGamePlay);

        aircraftInput.Suspended = true;
        EnableDisableButtons(inGamePlay ? InGame : MainMenu, false);
        frozenInput = true;

        inGameIndicators.ResetAircraft(null, null, -1);

        BlackCover.gameObject.SetActive(true);
        BlackCover.alpha = 1f;

        // Waits until at least one fixed step has passed, with the screen black, before the route
        // and physics state are reset.
        float waitForFixedUpdate = Time.fixedTime + Time.fixedDeltaTime;
        while (waitForFixedUpdate >= Time.fixedTime)
        {
            yield return 0;
        }

        routesManager.ResetAircraft(null);

        if (camFollow != null)
        {
            camFollow.Target = null;
        }

        if (timeWeatherMng != null)
        {
            timeWeatherMng.LightningStrike.SetStrikeParent(timeWeatherMng.transform, false);
        }

        camPivot = null;

        AircraftController aircraft = aircraftInput.GetComponent(typeof(AircraftController)) as AircraftController;
        // The receiver objects are copied from the old aircraft before it is destroyed, so they
        // can be reattached to the new one. The new prefab instance must have at least as many
        // entries.
        GameObject[] savedWarningReceivers = new GameObject[aircraft.WarningReceivers.Length];
        for (int i = savedWarningReceivers.Length - 1; i >= 0; --i)
        {
            savedWarningReceivers[i] = aircraft.WarningReceivers[i].ReceiverObject;
        }

        AircraftSpecialLighting aircraftSpecLight = aircraftInput.GetComponent(typeof(AircraftSpecialLighting)) as AircraftSpecialLighting;
        GameObject[] savedTunnelReceivers = new GameObject[aircraftSpecLight != null ? aircraftSpecLight.TunnelEventReceivers.Length : 0];
        for (int i = savedTunnelReceivers.Length - 1; i >= 0; --i)
        {
            savedTunnelReceivers[i] = aircraftSpecLight.TunnelEventReceivers[i].ReceiverObject;
        }

        Destroy(aircraftInput.gameObject);
        aircraftInput = null; // prevent using it until aircraft ready

        if (!inGamePlay)
        {
            routesManager.IdxCrtRoute = FlightRoutesManager.IdxMainMenuRoute;
        }

        // Element 0 is the aircraft's start pose. Element 1, if not null, is the camera's start
        // pose; otherwise the camera uses element 0.
        Transform[] startTransforms = routesManager.SelectRoute(routesManager.IdxCrtRoute);

        Camera cam = Camera.main;
        Transform camTr = startTransforms[1] != null ? startTransforms[1] : startTransforms[0];
        cam.transform.position = camTr.position;
        cam.transform.rotation = camTr.rotation;

        if (timeWeatherMng != null)
        {
            timeWeatherMng.ApplyPreset(routesManager.GetCrtRouteTimeWeatherId(), camTr.position);
        }

        EnableDisableAfterRouteOver(true, !inGamePlay);

        // Gives the weather preset one frame to apply before the second fixed-step wait and the
        // spawn of the new aircraft.
        yield return 0; // to set the time weather preset

        waitForFixedUpdate = Time.fixedTime + Time.fixedDeltaTime;
        while (waitForFixedUpdate >= Time.fixedTime)
        {
            yield return 0;
        }

        // start of player control

        GameObject newAircraftObj = (GameObject)Instantiate(AircraftPrefab, startTransforms[0].position, startTransforms[0].rotation);
        // The new aircraft is created at the start pose. The route manager receives it before the
        // saved receivers and the camera pivot are attached.
        newAircraftObj.name = AircraftPrefab.name + "_New";

        aircraft = newAircraftObj.GetComponent(typeof(AircraftController)) as AircraftController;
        routesManager.ResetAircraft(aircraft);

        for (int i = savedWarningReceivers.Length - 1; i >= 0; --i)
        {
            aircraft.WarningReceivers[i].ReceiverObject = savedWarningReceivers[i];
        }

        aircraftSpecLight = newAircraftObj.GetComponent(typeof(AircraftSpecialLighting)) as AircraftSpecialLighting;
        for (int i = savedTunnelReceivers.Length - 1; i >= 0; --i)
        {
            aircraftSpecLight.TunnelEventReceivers[i].ReceiverObject = savedTunnelReceivers[i];
        }

        aircraftInput = newAircraftObj.GetComponent(typeof(AircraftUserInput)) as AircraftUserInput;
        if (camFollow != null)
        {
            // The camera follows a child named "CamPivot" if there is one, or else the aircraft's
            // root transform.
            camPivot = newAircraftObj.transform.FindChild("CamPivot");
            if (camPivot == null)
            {
                camPivot = newAircraftObj.transform;
            }
            camFollow.Target = camPivot;
        }
        
        if (inGamePlay)
        {          
            // The camera tracking choice made in earlier flights is applied again to the new
            // aircraft.
            EnableDisableCamTrackCheckpoints(camTrackCheckpoints);
            inGameIndicators.ResetAircraft(aircraft, routesManager.CrtTrackingPosition, routesManager.IdxCrtRoute);

            if (timeWeatherMng != null)
            {
                aircraft.WindForce = timeWeatherMng.GetWindForceVector();
                if (timeWeatherMng.IsRaining)
                {
                    // Only rain changes WetFactor here, so a dry route leaves the new aircraft's
                    // own value unchanged.
                    aircraft.WetFactor = 0.9f;
                }

                if (timeWeatherMng.IsLightning)
                {
                    timeWeatherMng.LightningStrike.SetStrikeParent(aircraft.transform, true);
                }
            }
            
            aircraftInput.PlayClickSound = ClickButtonSound;
            aircraftInput.Suspended = false;          
            EnableDisableButtons(InGame, true);
			
			PaintMenu.gameObject.SetActive(false);
		}
		else
		{
			// For the menu, it pauses again and resets the stack to the main menu, so the new
			// aircraft sits frozen behind the menus.
			EnableDisableGame(false, false);
			EnableDisableButtons(MainMenu, true);
		 	PaintMenu.gameObject.SetActive(true);
		}

        // Starts the one-second fade that Update runs, and lets Escape work again.
        fadeOutTime = 1f;
        frozenInput = false;
    }

    void OnBack()
    {
        GoToMenu();
        ClickButtonSound();
    }

    void OnPlay()
    {
        // Builds the key "Route0", the progress entry for the first route.
        string playerPrefsKey = RouteKey + 0.ToString();
        // On the very first play, unless all levels are unlocked, it saves 0 for route 0 and goes
        // straight to that route's briefing with the tutorial level set to 0.
        if (!PlayerPrefs.HasKey(playerPrefsKey) && !AllLevelsUnlocked)
        {
            PlayerPrefs.SetInt(playerPrefsKey, 0);
            Tutorial.LevelNumber = 0;
            OpenRouteBriefingMenu(0, true);
        }
        else
        {
            OpenLevelSelectMenu(false);
        }
        ClickButtonSound();
    }

    void OnPlayFreeflight()
    {
        Tutorial.LevelNumber = 99;
        routesManager.IdxCrtRoute = FlightRoutesManager.IdxFreeflightRoute;
        OnStartFlight();
    }

    void OnStartFlight()
    {
        // If an AdManager exists, PrepareStartFlight is passed to it as a callback; otherwise the
        // flight starts at once.
        AdManager adManager = FindObjectOfType<AdManager>();
        if (adManager != null)
        {
            adManager.ShowAd(PrepareStartFlight);
        }
        else
        {
            PrepareStartFlight();
        }
    }
    void PrepareStartFlight()
    {
        // Tutorial level 0 starts the tutorial, and every other level, free flight's 99 included,
        // turns it off.
        if (Tutorial.LevelNumber == 0)
        {
            Tutorial.instance.InitializeTutorial();
        }
        else
        {
            Tutorial.instance.DisableTutorial();
        }

        StartCoroutine(ResetAircraftForNewRoute(true));
        ClickButtonSound();
    }

    void OnMainMenu()
    {
        StartCoroutine(ResetAircraftForNewRoute(false));
        ClickButtonSound();
    }

    void OnRestart()
    {
        // A route flight returns to its briefing with the current route kept (index -1). Free
        // flight has no briefing, so it starts again directly.
        if (routesManager.IdxCrtRoute != FlightRoutesManager.IdxFreeflightRoute)
        {
            OpenRouteBriefingMenu(-1, true);
            ClickButtonSound();
        }
        else
        {
            OnStartFlight();
        }
    }

    void OnLevelSelect()
    {
        OpenLevelSelectMenu(false);
        ClickButtonSound();
    }

    void OnLevelSelected(GameObject sender)
    {
        Tutorial.LevelNumber = sender.GetComponent<LevelButton>().IdxLevel;
        OpenRouteBriefingMenu(sender.GetComponent<LevelButton>().IdxLevel, true);
        ClickButtonSound();
    }

    void OnPauseMenu()
    {
        EnableDisableGame(false);
        EnableDisableAutoRotateAroundAircraft(true);
        var routeIdx = routesManager.IdxCrtRoute;
        RoutePausedTitle.text = string.Format(baseTitlePaused, routeIdx != FlightRoutesManager.IdxFreeflightRoute ? (routeIdx + 1).ToString("00") : "Free");
        // Pushed without a reset, so it sits on top of the game panel. Resuming resets the stack
        // to the game panel through EnableDisableGame.
        GoToMenu(PauseMenu);
        ClickButtonSound();
    }

    void OnResume()
    {
        EnableDisableGame(true);
        EnableDisableAutoRotateAroundAircraft(false);
        ClickButtonSound();
    }

    void OnCamTrack()
    {
        EnableDisableCamTrackCheckpoints(!camTrackCheckpoints);
        ClickButtonSound();
    }

    void OnCheckpoint(bool collected)
    {
        inGameIndicators.NewCheckpoint(collected, routesManager.CrtCheckpoint, routesManager.CrtTrackingPosition, routesManager.GetCheckpointsRemaining());
        TrackOtherCheckpoint();
    }

    void OnCrashed()
    {
        EnableDisableAfterRouteOver(false);
    }

    void OnContinue()
    {
        // Moves to the next route index; OnRouteEnded enables the Continue button only when that
        // route exists.
        Tutorial.LevelNumber = routesManager.IdxCrtRoute+1;
        OpenRouteBriefingMenu(routesManager.IdxCrtRoute + 1, true);
        ClickButtonSound();
    }

    void OnLanded(bool success)
    {
        inGameIndicators.NewCheckpoint(success, FlightRoutesManager.FlagLanded, null, -1);
    }

    /// <summary>
    /// Shows the summary and updates saved progress. The best star count is saved only when it
    /// improves. The next route gets a saved 0 entry the first time the current route is completed.
    /// </summary>
    void OnRouteEnded(FlightRoutesManager.Result result)
    {
        EnableDisableGame(false);
        GoToMenu(RouteSummaryMenu, true);
        RouteSummaryAdditional.text = string.Empty;
        if (result.IdxRoute != FlightRoutesManager.IdxFreeflightRoute)
        {
            RouteSummaryTitle.text = string.Format(baseTitleSummary, (result.IdxRoute + 1).ToString("00"));
            string playerPrefsKey = RouteKey + result.IdxRoute.ToString();
            int bestResult = PlayerPrefs.GetInt(playerPrefsKey);
            int crtResult = result.GetNumStars();
            // A null Crashed value means the route was completed; in that case three stars are
            // shown, filled up to the number earned.
            if (result.Crashed == null)
            {
                RouteSummaryLabel.text = "Route Completed Successfully!";
                Star1.gameObject.SetActive(true);
                Star2.gameObject.SetActive(true);
                Star3.gameObject.SetActive(true);
                Star1.spriteName = crtResult >= 1 ? LevelButton.StarFull : LevelButton.StarEmpty;
                Star2.spriteName = crtResult >= 2 ? LevelButton.StarFull : LevelButton.StarEmpty;
                Star3.spriteName = crtResult >= 3 ? LevelButton.StarFull : LevelButton.StarEmpty;
                if (crtResult > bestResult)
                {
                    PlayerPrefs.SetInt(playerPrefsKey, crtResult);
                    if (levelButtons != null)
                    {
                        levelButtons[result.IdxRoute].SetStatus(crtResult);
                    }
                }

                int nextRouteIdx = result.IdxRoute + 1;
                if (nextRouteIdx < routesManager.Routes.Length)
                {
                    playerPrefsKey = RouteKey + nextRouteIdx.ToString();
                    if (!PlayerPrefs.HasKey(playerPrefsKey))
                    {
                        PlayerPrefs.SetInt(playerPrefsKey, 0);
                        if (levelButtons != null)
                        {
                            levelButtons[nextRouteIdx].SetStatus(0);
                        }
                    }

                    ContinueButton.isEnabled = true;
                }
                else
                {
                    RouteSummaryAdditional.text = "All Flight Routes Completed!";

                    ContinueButton.isEnabled = false;
                }
            }
        }          
        else
        {
            RouteSummaryTitle.text = string.Format(baseTitleSummary, "Free");
        }

        // A crash message replaces the label text, hides the stars and disables Continue, for free
        // flight too.
        if (result.Crashed != null)
        {
            RouteSummaryLabel.text = WarningTextColor + result.Crashed;
            Star1.gameObject.SetActive(false);
            Star2.gameObject.SetActive(false);
            Star3.gameObject.SetActive(false);
            ContinueButton.isEnabled = false;
        }

        stringBuilder.Remove(0, stringBuilder.Length);
        // Only whole seconds are used, so 125.7 s shows as 00:02:05.
        var timeAirborne = new System.TimeSpan(0, 0, (int)routesManager.TimeAirborne);
        stringBuilder.AppendLine(timeAirborne.ToString());
        // Distance is divided by 1000 and speed multiplied by 3.6 for the km and km/h labels, so
        // 12345 gives "12.3 km" and 50 gives "180 km/h".
        stringBuilder.Append((routesManager.DistTraveled / 1000f).ToString("F1"));
        stringBuilder.AppendLine(" km");
        stringBuilder.Append((routesManager.AverageSpeed * 3.6f).ToString("F0"));
        stringBuilder.AppendLine(" km/h");
        stringBuilder.Append(result.CollectedCheckpoints);
        stringBuilder.Append(" / ");
        stringBuilder.Append(result.TotalCheckpoints);
        stringBuilder.AppendLine();
        RouteSummaryValues.text = stringBuilder.ToString();
    }

    void OnOptions()
    {
        GoToMenu(OptionsMenu);
        ClickButtonSound();
    }

    void OnControls()
    {
        GoToMenu(ControlsMenu);
        ClickButtonSound();
    }

    void OnDeviceInfo()
    {
        GoToMenu(DeviceInfoMenu);
        ClickButtonSound();
    }

    void OnSoundVolumeChanged(float sliderVal)
    {
        if (DontExecOptions(0))
        {
            return;
        }

        Useful.ChangeSoundMasterVolume(sliderVal);
        PlayerPrefs.SetFloat(SoundVolKey, sliderVal);
    }

    void OnMusicVolumeChanged(float sliderVal)
    {
        if (DontExecOptions(1))
        {
            return;
        }

        Useful.ChangeMusicMasterVolume(sliderVal);
        PlayerPrefs.SetFloat(MusicVolKey, sliderVal);
    }

    void OnFrameRateLimitChecked(bool checkedVal)
    {
        if (DontExecOptions(2))
        {
            return;
        }

        // A target of -1 lets the platform use its default frame rate.
        Application.targetFrameRate = checkedVal ? 40 : -1;
        PlayerPrefs.SetInt(FrameRateLimitKey, checkedVal ? 1 : 0);
        ClickButtonSound();
    }

    void OnShadowsChecked(bool checkedVal)
    {
        if (DontExecOptions(3))
        {
            return;
        }

        MainLight.shadows = checkedVal ? LightShadows.Hard : LightShadows.None;
        PlayerPrefs.SetInt(ShadowsKey, checkedVal ? 1 : 0);
        ClickButtonSound();
    }

    void OnTerrainBumpmapChecked(bool checkedVal)
    {
        if (DontExecOptions(4))
        {
            return;
        }

        // The bumpmap flag is combined with the saved terrain quality level, which defaults to the
        // maximum, to pick the materials.
        if (!dontLoadNewMaterials)
        {
            var splats = PlayerPrefs.GetInt(TerrainQualityKey, NumTerrainQualityLevels);
            LoadAndSetNewMaterials(splats, checkedVal);
        }

        PlayerPrefs.SetInt(TerrainBumpmapKey, checkedVal ? 1 : 0);
        ClickButtonSound();
    }

    void OnTerrainQualityChanged(float sliderVal)
    {
        if (DontExecOptions(5))
        {
            return;
        }

        // With 4 levels, a slider value of 0.75 gives 3 and 0.6 rounds to 2. That level is both
        // the quality used to load materials and the value saved.
        var splats = Mathf.RoundToInt(sliderVal * NumTerrainQualityLevels);
        var bump = PlayerPrefs.GetInt(TerrainBumpmapKey, 1) > 0;
        LoadAndSetNewMaterials(splats, bump);
        PlayerPrefs.SetInt(TerrainQualityKey, splats);
    }

    bool DontExecOptions(int idx)
    {
        // Returns true once per index after Start has created the array; before that, every call
        // runs normally.
        if (dontExecOptionsFirstTime != null && dontExecOptionsFirstTime[idx])
        {
            dontExecOptionsFirstTime[idx] = false;
            return true;
        }
        return false;
    }

    void LoadAndSetNewMaterials(int numSplats, bool bump)
    {
        // With numSplats 3 and bump on, the loop tries _3_Bump, then _2_Bump, then _1_Bump. It
        // uses the first material that loads, and level 0 is never tried.
        var suffix = string.Format("_{0}_{1}", numSplats, bump ? TerrainQualityData.BumpSuffix : TerrainQualityData.DiffuseSuffix);
        foreach (var data in TerrainQualData)
        {
            var s = suffix;
            // If numSplats is 0, no lookup happens and the terrains keep their current material.
            for (var i = numSplats - 1; i >= 0; --i)
            {
                var mat = Resources.Load<Material>(data.Name + s);
                if (mat != null)
                {
                    foreach (var t in data.Terrains)
                    {
                        t.renderer.sharedMaterial = mat;
                    }
                    break;
                }
                s = string.Format("_{0}_{1}", i, bump ? TerrainQualityData.BumpSuffix : TerrainQualityData.DiffuseSuffix);
            }
        }
    }

    void OnContinueTutorial(object buttonPressed)
    {
        inGameIndicators.ProcessTutorialButton(buttonPressed);
        ClickButtonSound();
    }

    void OnSkipTutorial()
    {
        inGameIndicators.ProcessTutorialButton(null);
        ClickButtonSound();
    }

    void OnPrevPaint()
    {
        // If the current texture is not in AircraftTextures, nothing changes, but the click still
        // plays.
        var crtTex = AircraftMainMaterial.mainTexture;
        for (var i = 0; i < AircraftTextures.Length; ++i)
        {
            if (AircraftTextures[i] == crtTex)
            {
                // Wraps around, so the texture before the first one is the last one.
                i = i > 0 ? i - 1 : AircraftTextures.Length - 1;
                AircraftMainMaterial.mainTexture = AircraftTextures[i];
                break;
            }
        }
        ClickButtonSound();
    }

    void OnNextPaint()
    {
        var crtTex = AircraftMainMaterial.mainTexture;
        for (var i = 0; i < AircraftTextures.Length; ++i)
        {
            if (AircraftTextures[i] == crtTex)
            {
                // Wraps around, so the texture after the last one is the first one.
                i = i < AircraftTextures.Length - 1 ? i + 1 : 0;
                AircraftMainMaterial.mainTexture = AircraftTextures[i];
                break;
            }
        }
        ClickButtonSound();
    }

    void ClickButtonSound()
    {
        if (audioSrc != null)
        {
            // The click plays at the master sound volume; the clip is set on each call, not on the
            // source.
            audioSrc.PlayOneShot(ButtonSound, Useful.SoundMasterVolume);
        }
    }
}
