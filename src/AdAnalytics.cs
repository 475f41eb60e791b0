using UnityEngine;

/// <summary>
/// Wraps the analytics instance with fixed category and action strings. Every label starts with
/// "Screen: ", so the current-level and named-screen overloads produce matching labels.
/// </summary>
class AdAnalytics
{
    /// <summary>
    /// Event categories, sent as the first argument of each event hit. Reports group on these exact
    /// strings.
    /// </summary>
    public struct EventType
    {
        public static string InternalAd = "Internal Advertisement";
		public static string ExternalAd = "External Advertisement";
		public static string MoreGames = "More Games";
    }

    public struct ActionType
    {
        public static string AdClicked = "AdClicked";
        public static string AdShown = "AdShown";
		public static string ButtonClicked = "ButtonClicked";
    }

    /// <summary>
    /// Only GOOGLE is opened by the code here, on every platform.
    /// </summary>
    public struct Links
    {
        public static string GOOGLE = "https://play.google.com/store/apps/developer?id=Example+Studio";
        public static string AMAZON = "amzn://apps/android?s=Example%20Studio";
        public static string IOS = "https://itunes.apple.com/us/artist/example-studio/id000000000";
        public static string WINDOWS = "http://www.windowsphone.com/en-GB/store/publishers?publisherId=Example%20Studio";
    }

    GoogleUniversalAnalytics m_gua;

    /// <summary>
    /// The instance is stored as given and never null-checked, so every report method needs a
    /// non-null instance.
    /// </summary>
    public AdAnalytics(GoogleUniversalAnalytics googleAnalytics)
    {
        m_gua = googleAnalytics;
    }

	/// <summary>
	/// InHouse AD Shown from the current level
	/// </summary>
    public void IASShown()
    {
        // The label comes from the loaded scene name, e.g. scene "Menu" gives "Screen: Menu".
        m_gua.sendEventHit(AdAnalytics.EventType.InternalAd, ActionType.AdShown, "Screen: " + Application.loadedLevelName);
    }

    /// <summary>
    /// InHouse AD Shown from a given screen name
    /// </summary>
    /// <param name="screen"></param>
    public void IASShown(string screen)
    {
		m_gua.sendEventHit(AdAnalytics.EventType.InternalAd, ActionType.AdShown, "Screen: " + screen);
    }

	/// <summary>
	/// InHouse AD clicked from the current level
	/// </summary>
	/// <param name="link"></param>
    public void IASClicked(string link)
    {
        // Link "x" on scene "Menu" gives "Screen: Menu | Game: x".
        m_gua.sendEventHit(AdAnalytics.EventType.InternalAd, ActionType.AdClicked, "Screen: " + Application.loadedLevelName + " | Game: " + link);
    }

	/// <summary>
	/// InHouse AD clicked from a given screen name
	/// </summary>
	/// <param name="link"></param>
	/// <param name="screen"></param>
    public void IASClicked(string link, string screen)
    {
        m_gua.sendEventHit(AdAnalytics.EventType.InternalAd, ActionType.AdClicked, "Screen: " + screen + " | Game: " + link);
    }

	/// <summary>
	/// Interstitial AD Shown from the current level
	/// </summary>
    public void InterstitialShown()
    {
        m_gua.sendEventHit(AdAnalytics.EventType.ExternalAd, ActionType.AdShown, "Screen: " + Application.loadedLevelName);
    }

	/// <summary>
	/// Interstitial AD Shown from a given screen
	/// </summary>
	/// <param name="screen"></param>
	public void InterstitialShown(string screen)
    {
        m_gua.sendEventHit(AdAnalytics.EventType.ExternalAd, ActionType.AdShown, "Screen: " + screen);
    }

	/// <summary>
	/// Interstitial AD clicked from the current level
	/// </summary>
    public void InterstitialClicked()
    {
        m_gua.sendEventHit(AdAnalytics.EventType.ExternalAd, ActionType.AdClicked, "Screen: " + Application.loadedLevelName);
    }

	/// <summary>
	/// Interstitial AD clicked from a given screen
	/// </summary>
	/// <param name="screen"></param>
	public void InterstitialClicked(string screen)
    {
        m_gua.sendEventHit(AdAnalytics.EventType.ExternalAd, ActionType.AdClicked, "Screen: " + screen);
    }

	/// <summary>
	/// More games clicked from the current level
	/// </summary>
	public void MoreGamesBtnClicked()
	{
		// The store page opens before the hit is sent, with no platform check.
		Application.OpenURL(Links.GOOGLE);
		m_gua.sendEventHit(AdAnalytics.EventType.MoreGames, ActionType.ButtonClicked, "Screen: " + Application.loadedLevelName);
	}

	/// <summary>
	/// More games clicked from a given screen name
	/// </summary>
	/// <param name="screen"></param>
	public void MoreGamesBtnClicked(string screen)
	{
		Application.OpenURL(Links.GOOGLE);
		m_gua.sendEventHit(AdAnalytics.EventType.MoreGames, ActionType.ButtonClicked, "Screen: " + screen);
	}
    //send screen event for ad
    public void ScreenChanged(string screen)
    {
        // Sends a screen hit, not an event hit.
        m_gua.sendAppScreenHit(screen);
    }
} 
