/*
 * Manages interstitial and in-house banner ads across scene loads, counting plays to decide when
 * an interstitial is due and reporting ad events through AdAnalytics. Awake samples connectivity
 * and subscribes handlers to the ad providers' events, and Start requests the first interstitial
 * and builds the analytics wrapper from Analytics.gua. ShowAd stores the caller's callback, which
 * runs at once when no ad is due or none has been received, or later when the interstitial is
 * dismissed. Dismissals, click-aways, failed loads and level loads all call LoadInterstitialAd
 * again, and recievedAd tracks whether an interstitial is ready.
 */
using UnityEngine;
using System;
using MG.Enums;

public class AdManager : MonoBehaviour {

    /// <summary>
    /// Replaces numberOfPlaysToShowAd once the first interstitial is shown, so the first threshold
    /// can differ from later ones.
    /// </summary>
    public int afterFirstTime;	
    public int numberOfPlaysToShowAd;
	public GoogleUniversalAnalytics m_gua;

	//additional variables
	int currentNumberOfPlays = 0;
	public float checkTime = 2.0f;

	public delegate void SimpleCallBack();
	SimpleCallBack callbackMethod;
    bool recievedAd = false;

    private bool firstTimeInit = true;
    private bool isConnectedToInternet;

    private AdAnalytics adAnalytics;

	private void Awake()
	{
        // Connectivity is sampled only here, so ads stay skipped for this object's lifetime if it
        // starts offline.
        isConnectedToInternet = Application.internetReachability == NetworkReachability.NotReachable ? false : true;
        Debug.Log(Application.internetReachability);
		// Keeps this object and its event subscriptions alive across scenes, so OnLevelWasLoaded
		// runs for each new level.
		DontDestroyOnLoad(this);
        if (isConnectedToInternet && firstTimeInit)
        {
            Debug.Log("Awoken");
           
            MoreGamers.OnBannerReceived += HandleOnIASAdReceived;

            AdmobAdAgent.OnFailedToReceiveAdInterstitial += HandleOnFailedToReceiveAdInterstitial;
            AdmobAdAgent.OnReceiveAdInterstitial += HandleOnReceiveAdInterstitial;
            AdmobAdAgent.OnDismissScreenInterstitial += HandleOnDismissScreenInterstitial;
            AdmobAdAgent.OnLeaveApplicationInterstitial += HandleOnLeaveApplicationInterstitial;
            firstTimeInit = false;
        }
	}

	/// <summary>
	/// Initialize this instance.
	/// </summary>
	void Start()
	{
		//start waiting for an ad
        LoadInterstitialAd(); //this loads and waits for a banner ad
		
		m_gua = Analytics.gua;
		adAnalytics = new AdAnalytics(m_gua);
	}

	/// <summary>
	/// Shows the interstitial ad if enough plays have passed. 
	/// </summary>
	/// <param name="callback">Callback for when the add is OVER.</param>
    public void ShowAd(SimpleCallBack callback = null)
    {
		Debug.Log("ShowAd called in Ad Manager");   
		currentNumberOfPlays++;
        callbackMethod = callback;
		Debug.Log("Recieved Ad"+recievedAd);
		Debug.Log(currentNumberOfPlays + " / " + numberOfPlaysToShowAd);

        // Example: with numberOfPlaysToShowAd 3 and afterFirstTime 5, the third call shows an ad,
        // resets the count and sets the threshold to 5, so the next ad comes five calls later.
        if (currentNumberOfPlays >= numberOfPlaysToShowAd && isConnectedToInternet)
        {
            currentNumberOfPlays = 0;
            AdmobAd.Instance().ShowInterstitialAd();
            numberOfPlaysToShowAd = afterFirstTime;
            callbackMethod = callback;
            // With no interstitial received, the callback runs now so the caller is not left
            // waiting for a dismissal.
            if (!recievedAd)
            {
                Debug.Log("No ad recieved, immediate callback");
                if (callbackMethod != null)
                {
                    callbackMethod();
                }
            }
        }
        else
        {
            Debug.Log("No need for ad loading yet");
            if (callbackMethod != null)
            {
                callbackMethod();
            }
        }
    }

    public void LoadInterstitialAd()
    {
        if (isConnectedToInternet)
        {
            AdmobAd.Instance().LoadInterstitialAd(true);
            DoInHouseAds();
        }
    }

    private void DoInHouseAds()
    {
        try
        {
            // A missing or failing in-house ad service is only logged, so LoadInterstitialAd does
            // not throw from here.
            MoreGamers.Instance.banner(BannerSize.LARGE);
        }
        catch (Exception ex)
        {
            Debug.Log("No IAS found. Ex:" + ex.ToString());
        }
    }

    void HandleOnIASAdReceived(object sender, MG.Events.EventBannerArgs e)
    {
        // Level number 99 is reported as "Free flight"; any other level reports its number as the
        // screen name.
        if (Tutorial.LevelNumber != 99)
        {
            adAnalytics.IASShown(Tutorial.LevelNumber + "");
        }
        else
        {
            adAnalytics.IASShown("Free flight");
        }
        GameObject ihad = GameObject.FindGameObjectWithTag("IHAD");
        // Includes inactive children; each texture needs an AdOpener, which keeps the click URL
        // for OpenURL.
        UITexture[] textures = ihad.GetComponentsInChildren<UITexture>(true);
        for (int i = 0; i < textures.Length; i++)
        {
            textures[i].mainTexture = e.Image;
            textures[i].GetComponent<AdOpener>().ParseURL(e.ClickURL);
        }

    }

    void HandleOnDismissScreenInterstitial()
    {
        if (Tutorial.LevelNumber != 99)
        {
            adAnalytics.InterstitialShown(Tutorial.LevelNumber + "");
        }
        else
        {
            adAnalytics.InterstitialShown("Free flight");
        }
        Debug.Log("Dismissed Interstitial");
        recievedAd = false; // a dismissed ad is used up
        if (callbackMethod != null)
        {
            // Runs the callback stored by ShowAd, then requests the next interstitial.
            callbackMethod();
        }
        LoadInterstitialAd();
    }

    void HandleOnReceiveAdInterstitial()
    {
        Debug.Log("Recieved Ad");
        recievedAd = true;
    }

    void HandleOnFailedToReceiveAdInterstitial(string err)
    {
        Debug.Log("Failed to recieve ad with error:" + err);
        // A failed load retries straight away.
        LoadInterstitialAd();
        recievedAd = false;
    }

    /// <summary>
    /// Leaving the app from an interstitial is counted as a click.
    /// </summary>
    void HandleOnLeaveApplicationInterstitial()
    {
        if (Tutorial.LevelNumber != 99)
        {
            adAnalytics.InterstitialClicked(Tutorial.LevelNumber + "");
        }
        else
        {
            adAnalytics.InterstitialClicked("Free flight");
        }
        LoadInterstitialAd();
    }
	/// <summary>
	/// Call this when User clicks more games button to get to other free games links
	/// </summary>
	public void MoreGamesClicked()
	{
		adAnalytics.MoreGamesBtnClicked();
	}


	void OnLevelWasLoaded(int level)
	{
		LoadInterstitialAd();
	}

}
