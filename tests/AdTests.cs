// Job 24: interstitials, the in-house banner, analytics hits and More Games.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AdTests : GameTest
{
    /// <summary>
    /// Each test in this class runs with the network reported as reachable over the local network
    /// and gives ClearAdEvents to the base fixture.
    /// </summary>
    public AdTests() : base(NetworkReachability.ReachableViaLocalAreaNetwork, ClearAdEvents) { }

    // The plug-in events are static: drop the handlers of earlier scenes so only the live AdManager answers.
    internal static void ClearAdEvents()
    {
        const BindingFlags flags = BindingFlags.Static | BindingFlags.NonPublic;
        foreach (string e in new[] { "OnReceiveAdInterstitial", "OnFailedToReceiveAdInterstitial", "OnDismissScreenInterstitial", "OnLeaveApplicationInterstitial" })
            typeof(AdmobAdAgent).GetField(e, flags).SetValue(null, null);
        typeof(MoreGamers).GetField("OnBannerReceived", flags).SetValue(null, null);
        // Emptied so each test asserts only on the analytics hits it causes itself.
        Analytics.gua.Hits.Clear();
    }

    [Fact]
    public void InterstitialOnTheSecondStartThenEveryThirdAndAReceivedAdHoldsTheFlightUntilDismissed()
    {
        // These are the values the landing test in FlightTests finds after route 1 is completed:
        // three stars on route 1, and a key for route 2 that is present.
        PlayerPrefs.SetInt("Route0", 3);
        PlayerPrefs.SetInt("Route1", 0);
        var shown = new List<int>();
        for (int start = 1; start <= 5; start++)
        {
            // An ad is made ready just before the second start, the first one that shows an
            // interstitial.
            if (start == 2) AdmobAdAgent.DeliverReceived();
            string screen = null;
            string log = Log(() => screen = Do("click Play", "click Level2", "click StartFlight", "wait 2"));
            if (log.Contains("AdMob: interstitial shown")) shown.Add(start);
            // While the interstitial is up, the flight has not begun and no AdShown hit is sent;
            // the dismissal sends the hit and asks for the next ad.
            if (start == 2)
            {
                Assert.DoesNotContain("[InGame]", screen);
                Assert.Empty(Analytics.gua.Hits);
                log = Log(() => { AdmobAdAgent.DeliverDismissed(); screen = Do("wait 2"); });
                Assert.Equal(new[] { "event: External Advertisement | AdShown | Screen: 1" }, Analytics.gua.Hits);
                Assert.Contains("AdMob: interstitial requested", log);
            }
            // Play 5 has no new ad loaded: the flight starts at once.
            Assert.Contains("[InGame]", screen);
            Do("click Pause", "click MainMenu", "wait 2");
        }
        // The ad shows on start 2 and then every third start, so 5 is the only other start out of
        // five that shows one.
        Assert.Equal(new[] { 2, 5 }, shown);
    }

    public class Offline : GameTest
    {
        /// <summary>
        /// This nested class repeats the setup with the network reported as unreachable.
        /// </summary>
        public Offline() : base(NetworkReachability.NotReachable, ClearAdEvents) { }

        [Fact]
        public void NoAdIsAskedForAndEveryFlightStartsAtOnce()
        {
            string screen = null;
            string log = Log(() => screen = Do("click FreeFlight", "wait 2", "click Pause", "click MainMenu", "wait 2", "click FreeFlight", "wait 2"));
            Assert.Contains("[InGame]", screen);
            Assert.DoesNotContain("AdMob", log);
            Assert.DoesNotContain("MoreGamers", log);
        }
    }

    [Fact]
    public void ABannerFillsTheInHouseTextureWithItsLinkAndClickingItOpensTheLink()
    {
        // Level 3 is what the hit reports as its screen number.
        Tutorial.LevelNumber = 3;
        var image = new Texture2D(1, 1);
        MoreGamers.DeliverBanner(image, "https://example.com/game");
        Assert.Same(image, GameObject.Find("Banner").GetComponent<UITexture>().mainTexture);
        Assert.Equal(new[] { "event: Internal Advertisement | AdShown | Screen: 3" }, Analytics.gua.Hits);
        Assert.Contains("OpenURL: https://example.com/game", Log(() => Do("click Banner")));
    }

    [Fact]
    public void MoreGamesOpensTheStoreAndSendsItsHit()
    {
        Assert.Contains("OpenURL: https://play.google.com/store/apps/developer?id=Example+Studio", Log(() => Do("click MoreGames")));
        Assert.Equal(new[] { "event: More Games | ButtonClicked | Screen: Main" }, Analytics.gua.Hits);
    }

    [Fact]
    public void FreeFlightIsLabelledFreeFlightAndLeavingThroughTheAdCountsAsAClick()
    {
        Do("click FreeFlight", "wait 2");
        // Here the hit's screen comes from the flight mode, and a new interstitial is requested,
        // as after a dismissal.
        string log = Log(AdmobAdAgent.DeliverLeftApplication);
        Assert.Equal(new[] { "event: External Advertisement | AdClicked | Screen: Free flight" }, Analytics.gua.Hits);
        Assert.Contains("AdMob: interstitial requested", log);
    }
}
