// Stand-in for the ad and analytics plug-ins: the AdMob plug-in (AdmobAd, AdmobAdAgent), the in-house
// banner plug-in (MoreGamers, MG.Enums, MG.Events) and the Google Universal Analytics plug-in
// (GoogleUniversalAnalytics, Analytics). No ad network is reached: requests are logged, and an answer
// reaches the game only when the host or a test delivers it through the agents' Deliver methods,
// never inside the call that asked.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MG.Enums
{
    public enum BannerSize { SMALL, MEDIUM, LARGE }
}

namespace MG.Events
{
    public class EventBannerArgs : EventArgs
    {
        public Texture Image;
        public string ClickURL;
    }
}

public class AdmobAd
{
    static readonly AdmobAd instance = new AdmobAd();
    public static AdmobAd Instance() { return instance; }

    public void LoadInterstitialAd(bool isTestDevice) { Debug.Log("AdMob: interstitial requested"); }
    public void ShowInterstitialAd() { Debug.Log("AdMob: interstitial shown"); }
}

public static class AdmobAdAgent
{
    public static event Action OnReceiveAdInterstitial;
    public static event Action<string> OnFailedToReceiveAdInterstitial;
    public static event Action OnDismissScreenInterstitial;
    public static event Action OnLeaveApplicationInterstitial;

    // Host or test: the native side's answers.
    public static void DeliverReceived() { if (OnReceiveAdInterstitial != null) OnReceiveAdInterstitial(); }
    public static void DeliverFailed(string error) { if (OnFailedToReceiveAdInterstitial != null) OnFailedToReceiveAdInterstitial(error); }
    public static void DeliverDismissed() { if (OnDismissScreenInterstitial != null) OnDismissScreenInterstitial(); }
    public static void DeliverLeftApplication() { if (OnLeaveApplicationInterstitial != null) OnLeaveApplicationInterstitial(); }
}

public class MoreGamers
{
    public static readonly MoreGamers Instance = new MoreGamers();
    public static event EventHandler<MG.Events.EventBannerArgs> OnBannerReceived;

    public void banner(MG.Enums.BannerSize size) { Debug.Log("MoreGamers: banner " + size + " requested"); }

    // Host or test: a banner arrives.
    public static void DeliverBanner(Texture image, string clickUrl)
    {
        if (OnBannerReceived != null) OnBannerReceived(Instance, new MG.Events.EventBannerArgs { Image = image, ClickURL = clickUrl });
    }
}

public class GoogleUniversalAnalytics
{
    // Every hit sent, in order, for a run or a test to read.
    public readonly List<string> Hits = new List<string>();

    public void sendEventHit(string eventCategory, string eventAction, string eventLabel)
    {
        Send("event: " + eventCategory + " | " + eventAction + " | " + eventLabel);
    }

    public void sendAppScreenHit(string screenName) { Send("screen: " + screenName); }

    void Send(string hit)
    {
        Hits.Add(hit);
        Debug.Log("Analytics " + hit);
    }
}

public static class Analytics
{
    public static GoogleUniversalAnalytics gua = new GoogleUniversalAnalytics();
}
