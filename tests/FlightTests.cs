// Jobs 4-8, 11, 15, 16: flights, flown with the host's commands as a player would.
using System;
using UnityEngine;
using Xunit;

public class FlightTests : GameTest
{
    [Fact]
    public void StartingAFlightRebuildsTheAircraftAtTheRouteStartWithInputLive()
    {
        // Do runs the host commands in order and returns the screen text after the last one, which
        // the asserts search.
        string screen = Do("click Play", "click StartFlight", "wait 2");
        Assert.StartsWith("[InGame]", screen);
        Assert.Contains("Throttle: 0%", screen);
        Assert.Contains("(CamTrack)", screen);
        Assert.Contains("Text: Welcome!", screen);
        AircraftController aircraft = Aircraft;
        Assert.Equal("Cessna_New", aircraft.name);
        // The aircraft stands exactly on the Start child of the first route, not merely near it.
        Assert.Equal(Scene.RoutesManager.Routes[0].transform.FindChild("Start").position, aircraft.transform.position);
        Assert.False(aircraft.GetComponent<AircraftUserInput>().Suspended);
        // The camera follows the CamPivot child, and throttle stick events go to the aircraft's
        // own object.
        Assert.Same(aircraft.transform.FindChild("CamPivot"), Scene.MainCamera.GetComponent<SmoothFollow>().Target);
        Assert.Same(aircraft.gameObject, Scene.Hud.ThrottleJoystick.eventReceiver);
        Assert.Same(Scene.UI, aircraft.WarningReceivers[0].ReceiverObject);
        Assert.False(Scene.Menus.BlackCover.gameObject.activeSelf);
        // The route's music must be the clip of a sound source found in the scene.
        Assert.Same(Scene.RoutesManager.Routes[0].MusicClip, Useful.FindSoundSourceByClip(Scene.RoutesManager.Routes[0].MusicClip).clip);
    }

    [Fact]
    public void KeysAndTouchControlsFlyTheAircraftAndTheHudFollows()
    {
        StartRoute1AndTakeOff();
        AircraftController aircraft = Aircraft;
        Assert.True(aircraft.IsAirborne);
        Assert.False(aircraft.GearDown);
        string screen = Host.Describe();
        Assert.Contains("Throttle: 100%", screen);
        Assert.Contains("Gear: UP", screen);
        Assert.Contains("Altitude: " + aircraft.Altitude.ToString("F0") + "m", screen);
        Assert.Contains("SpeedNeedle <Needle> turned", screen);

        // Dragging the roll-pitch stick 60 to the right for half a second must bank right, so the
        // right wing's direction points more than 0.2 downward.
        Do("drag RollPitchStick 60 0", "wait 0.5");
        Assert.True(aircraft.transform.right.y < -0.2f);
        Do("release RollPitchStick", "drag YawStick -60 0");
        Assert.Equal(-1f, aircraft.Yaw);
        // Held 60 down for one second, the throttle stick brings the throttle from 100% to between
        // 40% and 60%.
        Do("release YawStick", "drag ThrottleStick 0 -60", "wait 1", "release ThrottleStick");
        Assert.InRange(aircraft.Throttle, 0.4f, 0.6f);
        Assert.Contains("Brakes: ON", Do("click BrakesButton"));
        Assert.Contains("Gear: DOWN", Do("click GearButton"));
    }

    [Fact]
    public void TheGearStaysDownOnTheGround()
    {
        Do("click Play", "click StartFlight", "wait 2", "press G");
        Assert.True(Aircraft.GearDown);
    }

    [Fact]
    public void CheckpointsAreCollectedWithMessageAndSoundAndTheLandingAreaShowsAfterTheFirst()
    {
        Do("click Play", "click StartFlight", "wait 2");
        Renderer marker = Scene.RoutesManager.Routes[0].transform.FindChild("LandingArea/Marker").GetComponent<Renderer>();
        Renderer ring2 = Scene.RoutesManager.Routes[0].transform.FindChild("Checkpoint2/Ring").GetComponent<Renderer>();
        Assert.False(marker.enabled);
        Assert.False(ring2.enabled);
        // session[3..17] takes commands 3 to 16 of the recorded route 1 session, fourteen in all.
        string[] session = Session("route1.txt");
        Do(session[3..17]);
        Assert.True(WaitFor("Message: Checkpoint Collected! | Prepare for landing, | only 2 checkpoints left", 15f));
        Assert.Equal(1, Scene.RoutesManager.CrtCheckpoint);
        Assert.True(marker.enabled);
        Assert.True(ring2.enabled);
        // The checkpoint sound must be playing on some audio source in the scene.
        Assert.Contains(UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)), s => ((AudioSource)s).clip == Scene.RoutesManager.CheckpointClip && ((AudioSource)s).isPlaying);

        // On a route with one checkpoint, the landing area shows once it is passed.
        Transform route = Load().RoutesManager.Routes[0].transform;
        route.FindChild("Checkpoint2").gameObject.SetActive(false);
        route.FindChild("Checkpoint3").gameObject.SetActive(false);
        Do("click Play", "click StartFlight", "wait 2");
        Do(session[3..17]);
        Assert.True(WaitFor("Message: Checkpoint Collected!", 15f));
        Assert.True(route.FindChild("LandingArea/Marker").GetComponent<Renderer>().enabled);
    }

    [Fact]
    public void ACheckpointFlownPastIsMissed()
    {
        StartRoute1AndTakeOff();
        // Climbing on, the aircraft passes high over the first checkpoint.
        Assert.True(WaitFor("Message: Checkpoint Missed!", 20f));
        Assert.Equal(1, Scene.RoutesManager.CrtCheckpoint);

        // Taxied down the runway to the landing area, the aircraft passes under every checkpoint.
        Load();
        // W is held for 2 s and S for 2 s around a 42 s roll, then B is pressed; the aircraft
        // reaches the landing area without any of the three checkpoints, and the route still
        // counts as completed.
        string screen = Do("click Play", "click StartFlight", "wait 2", "click TutorialContinue", "hold W", "wait 2", "release W", "wait 42",
            "hold S", "wait 2", "release S", "press B", "wait 20");
        Assert.Contains("Result: Route Completed Successfully!", screen);
        Assert.Contains("| 0 / 3", screen);
    }

    [Fact]
    public void LandingInTheAreaShowsTheSummaryAndUnlocksTheNextRoute()
    {
        string screen = Do(Session("route1.txt"));
        Assert.Contains("[RouteSummaryMenu]\n  Title: Route 01 Summary\n  Result: Route Completed Successfully!\n  Star1 <StarFull>\n  Star2 <StarFull>\n  Star3 <StarFull>", screen);
        // The time must read 30 to 49 seconds and the distance 2.0 to 2.9 km, with all three
        // checkpoints passed.
        Assert.Matches(@"Values: 00:00:[34]\d \| 2\.\d km \| \d+ km/h \| 3 / 3", screen);
        Assert.Equal(3, PlayerPrefs.GetInt("Route0"));
        // A default of -1 tells a stored 0 apart from a missing key, so route 2's key must exist
        // with the value 0.
        Assert.Equal(0, PlayerPrefs.GetInt("Route1", -1));
        Assert.Contains("Title: Route 02", Do("click Continue"));
        // Both counters are zero-based, so 1 is the second route.
        Assert.Equal(1, Tutorial.LevelNumber);
        Assert.Equal(1, Scene.RoutesManager.IdxCrtRoute);
    }

    [Fact]
    public void AGearUpTouchdownCrashesAndTheSummaryShowsTheReasonWithoutStars()
    {
        StartRoute1AndTakeOff();
        // Holding the up arrow for 0.8 s puts the aircraft onto the ground with the gear still up.
        Do("hold UpArrow", "wait 0.8", "release UpArrow", "wait 4");
        Assert.Equal("Crashed! The gear was up on touchdown.", Aircraft.Crashed);
        // After a crash the camera follows nothing.
        Assert.Null(Scene.MainCamera.GetComponent<SmoothFollow>().Target);
        string screen = Do("wait 4");
        Assert.Contains("[RouteSummaryMenu]\n  Title: Route 01 Summary\n  Result: [FFB400]Crashed! The gear was up on touchdown.", screen);
        Assert.DoesNotContain("Star1", screen);
        // Time and average speed stop at the crash.
        Assert.Matches(@"Values: 00:00:0[56] \| 0\.2 km \| 1[12]\d km/h \| 0 / 3", screen);
        Assert.Contains("(Continue) disabled", screen);
        // With no key for route 2, a crash leaves that route locked.
        Assert.False(PlayerPrefs.HasKey("Route1"));
    }

    [Fact]
    public void TouchdownsTooHardOrBankedAndTerrainAheadCrash()
    {
        // Throttle off in a climb: the aircraft stalls and drops.
        StartRoute1AndTakeOff();
        // G lowers the gear, S is held for 2 s, and the down arrow is held for half a second.
        Do("press G", "hold S", "wait 2", "release S", "hold DownArrow", "wait 0.5", "release DownArrow");
        Assert.True(WaitFor("Title: Route 01 Summary", 30f));
        Assert.Equal("Crashed! The touchdown was too hard.", Aircraft.Crashed);

        // A landing banked in the flare.
        Load();
        // The first 29 commands of the session, indices 0 to 28, bring the aircraft into the
        // flare, and a 0.3 s right roll then banks it.
        Do(Session("route1.txt")[..29]);
        Do("hold RightArrow", "wait 0.3", "release RightArrow");
        Assert.True(WaitFor("Title: Route 01 Summary", 30f));
        Assert.Equal("Crashed! The wings were not level on touchdown.", Aircraft.Crashed);

        Load();
        StartRoute1AndTakeOff();
        Do("hold UpArrow", "wait 0.4", "release UpArrow");
        // The aircraft is moved to this point low over the terrain; the test expects a warning
        // first and then a crash.
        Aircraft.transform.position = new Vector3(-700f, 60f, 900f);
        Assert.True(WaitFor("Warning: COLLISION WARNING!", 6f));
        Assert.True(WaitFor("Title: Route 01 Summary", 30f));
        Assert.Equal("Crashed into the terrain!", Aircraft.Crashed);
    }

    // Runs frames until the screen shows the text; false if it does not within the time.
    static bool WaitFor(string text, float seconds)
    {
        // t adds Host.FrameTime for each "wait 0.02" command; with a frame time of 0.02 s,
        // WaitFor(text, 15f) reads the screen up to 750 times.
        for (float t = 0f; t < seconds; t += Host.FrameTime)
            if (Host.Execute("wait 0.02").Contains(text)) return true;
        return false;
    }

    [Fact]
    public void WarningsShowOnTheHudWhenTheyBegin()
    {
        StartRoute1AndTakeOff();
        // S stays held until after the stall is seen.
        Do("hold S", "hold DownArrow", "wait 0.8", "release DownArrow");
        Assert.True(WaitFor("Warning: STALLING!", 6f));
        Assert.Contains("Stall: STALL", Host.Describe());
        Do("release S");

        Load();
        StartRoute1AndTakeOff();
        // Placed 600 m up and then nosed down for 1.5 s, the aircraft first overspeeds and then
        // gets the pull-up warning.
        Aircraft.transform.position = new Vector3(0f, 600f, 300f);
        Do("hold UpArrow", "wait 1.5", "release UpArrow");
        Assert.True(WaitFor("Warning: SPEED CRITICAL! | APPLY BRAKES!", 15f));
        Assert.True(WaitFor("Warning: PULL UP!", 15f));
    }

    [Fact]
    public void TheCameraCirclesInMenusFollowsInFlightAndTracksTheNextCheckpoint()
    {
        Transform cam = Scene.MainCamera.transform;
        Vector3 menuPos = cam.position;
        float dist = Vector3.Distance(menuPos, Aircraft.transform.position);
        Do("wait 2");
        Assert.NotEqual(menuPos, cam.position);
        // The menu camera moves but keeps its distance to the aircraft, compared to one decimal
        // place.
        Assert.Equal(dist, Vector3.Distance(cam.position, Aircraft.transform.position), 1);

        StartRoute1AndTakeOff();
        Transform pivot = Aircraft.transform.FindChild("CamPivot");
        Assert.InRange(Vector3.Distance(cam.position, pivot.position), 3f, 25f);
        // A dot product above 0.8 means the camera looks within about 37 degrees of the aircraft's
        // heading.
        Assert.True(Vector3.Dot(cam.forward, Aircraft.transform.forward) > 0.8f);

        // Turned east, the aircraft no longer faces the checkpoint to the north; the camera does.
        Aircraft.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Do("click CamTrack", "wait 3");
        Vector3 toCheckpoint = Scene.RoutesManager.CrtTrackingPosition.position - pivot.position;
        // The camera-to-pivot direction and the pivot-to-checkpoint direction, both taken through
        // GetPlanarVector, must be less than 10 degrees apart.
        Assert.True(Vector3.Angle((pivot.position - cam.position).GetPlanarVector(), toCheckpoint.GetPlanarVector()) < 10f);
        Assert.Equal(new Color(1f, 0.7f, 0f), Scene.Hud.CamTrackLabel.color);
    }

    [Fact]
    public void TheTutorialBoxesGoByTheirConditionsAndMoveToThrottleToZeroWithOneCheckpointLeft()
    {
        string[] session = Session("route1.txt");
        // Each slice replays a part of the same session: [..3] is commands 0 to 2, session[3] is a
        // single command, [4..7] is commands 4 to 6, and so on.
        Assert.Contains("Text: Welcome!", Do(session[..3]));
        Assert.Contains("Text: Push the throttle stick up", Do(session[3], "wait 0.1"));
        Do(session[4..7]);
        Assert.Contains("Text: Above 90 km/h", Do("wait 0.1"));
        Assert.Contains("Text: Tap GEAR to raise", Do(session[7..12]));
        Assert.Contains("Text: Fly through the checkpoints", Do(session[12..14]));
        Do(session[14..17]);
        Assert.Contains("Text: Fly through the checkpoints", Do("wait 10"));
        // The text changes only once one checkpoint is left, here 9 s after the check above.
        Assert.Contains("Text: One checkpoint left", Do("wait 9"));
        Assert.Contains("Text: Tap GEAR to lower", Do("hold S", "wait 2", "release S"));
    }

    [Fact]
    public void SkipEndsTheTutorialAndOtherRoutesHaveNone()
    {
        Do("click Play", "click StartFlight", "wait 2");
        Assert.DoesNotContain("Text:", Do("click TutorialSkip", "wait 5"));
        Assert.False(Scene.Hud.TutorialMobiles.IsOn);

        // Level 1 is the second route, and after Restart the tutorial stays off for it.
        Tutorial.LevelNumber = 1;
        Do("click Pause", "click Restart", "click StartFlight", "wait 2");
        Assert.False(Scene.Hud.TutorialMobiles.IsOn);
    }

    [Fact]
    public void StarsAreTheFlooredShareOfCheckpointsAndFullWithoutAny()
    {
        // With 7 checkpoints and 5 passed, 3 × 5 / 7 ≈ 2.14 is floored to 2; 3 checkpoints with
        // none passed give 0; a null array gives the full 3.
        Assert.Equal(2, new FlightRoutesManager.Result(0, null, new FlightCheckpoint[7], 5).GetNumStars());
        Assert.Equal(0, new FlightRoutesManager.Result(0, null, new FlightCheckpoint[3], 0).GetNumStars());
        Assert.Equal(3, new FlightRoutesManager.Result(0, null, null, 0).GetNumStars());
    }

    [Fact]
    public void TutorialConditionsFoldLeftToRightAndAButtonMustBeTheBoxsChild()
    {
        var box = new GameObject("Box");
        var other = new GameObject("Other");
        var button = new GameObject("Continue");
        button.transform.parent = box.transform;
        // c builds a condition from its type, its comparison, its value and the operator that
        // joins it to the next condition.
        Func<ActiveTutorial.ConditionType, ActiveTutorial.ComparisonType, int, ActiveTutorial.OperatorType, ActiveTutorial.Condition> c =
            (type, comp, value, next) => new ActiveTutorial.Condition { Type = type, Comp = comp, Value = value, ToNext = next };
        // (checkpoint == 5 Or checkpoint >= 1) And button pressed
        var tutorial = new ActiveTutorial { IsOn = true, SequenceBoxes = new[] { new ActiveTutorial.TutorialBox {
            MessageBox = box, EnterConditions = new ActiveTutorial.Condition[0],
            ExitConditions = new[] {
                c(ActiveTutorial.ConditionType.Checkpoint_idx, ActiveTutorial.ComparisonType.Equal, 5, ActiveTutorial.OperatorType.Or),
                c(ActiveTutorial.ConditionType.Checkpoint_idx, ActiveTutorial.ComparisonType.BiggerEqual, 1, ActiveTutorial.OperatorType.And),
                c(ActiveTutorial.ConditionType.Button, ActiveTutorial.ComparisonType.Equal, 0, ActiveTutorial.OperatorType.And) } } } };
        tutorial.Reset();
        // With no enter conditions, the box shows on the first update.
        tutorial.UpdateSequence(0.1f, null);
        Assert.True(box.activeSelf);
        // Checkpoint 2 fails Equal 5 but passes BiggerEqual 1, so (false Or true) is true; the And
        // with the button still fails, because the press came from an object outside the box.
        tutorial.ReceiveCheckpointChange(2);
        tutorial.ReceiveBoxButtonPress(other);
        tutorial.UpdateSequence(0.1f, null);
        Assert.True(box.activeSelf);
        // Continue is a child of the box, so all the conditions hold and the box closes; with no
        // box after it, the index becomes -1.
        tutorial.ReceiveBoxButtonPress(button);
        tutorial.UpdateSequence(0.1f, null);
        Assert.False(box.activeSelf);
        Assert.Equal(-1, tutorial.CurrentBoxIdx);
    }
}
