/*
 * Tests for the older track scenes and camera controllers: each test opens a scene through Engine,
 * advances frames with Run or RunUntil while holding keys such as W, E and T, then asserts on
 * on-screen text, saved entries, speed, PlayerStats.Score or a computed camera point.
 */
using UnityEngine;
using Xunit;

/// <summary>TrackScene_v2 and TrackScene_v4, the earlier player controllers.</summary>
public class VersionTests : GameTest
{
    [Fact]
    public void Version2ShowsItsGearAndTimeAndSavesItsLapAsT()
    {
        // Seeds one saved entry so the lap's ("T", 8) entry is checked as following it.
        Save(("Ann", 5));
        Engine.Open("TrackScene_v2");
        Run(1);
        Assert.Equal(("Gear:Low", "90"), (TextOf("Gear"), TextOf("Time")));
        Run(1, E);
        Assert.Equal("Gear:High", TextOf("Gear"));
        Run(300, W);
        Run(1, E, W);
        Assert.Equal("Gear:Low", TextOf("Gear"));
        RunUntil(() => Engine.Scene == PlayerStats.FinishSceneName, 200, W);
        Assert.Equal(new[] { ("Ann", 5), ("T", 8) }, Saved());
    }

    [Fact]
    public void Version4LapSlidesToAStopAndOpensTheFinishSceneWithItsScore()
    {
        Engine.Open("TrackScene_v4");
        Run(1);
        CleanLap();
        Assert.True(Speed < 25);
        RunUntil(() => Engine.Scene == PlayerStats.FinishSceneName, 100, W);
        Assert.InRange(PlayerStats.Score, 500, 700);
    }

    [Fact]
    public void Version4LightsTheRingAtAnySpeedAndTEndsTheRace()
    {
        Engine.Open("TrackScene_v4");
        Run(1);
        Run(50, W);
        // Each step holds W for one frame, then coasts for two.
        Assert.True(PassRing(() => { Run(1, W); Run(2); }));
        Run(1, T);
        RunUntil(() => Engine.Scene == PlayerStats.FinishSceneName, 100, W);
    }

    [Fact]
    public void CamerasGetAPointAlongTheRotationsForward()
    {
        Engine.Open("TrackScene_v4");
        // A quarter turn about y with half-angle π/4 maps forward (0,0,1) to (1,0,0), so 4 units
        // from (1,2,3) gives (5,2,3).
        Quaternion right = new Quaternion(0, Mathf.Sin(Mathf.PI / 4), 0, Mathf.Cos(Mathf.PI / 4));
        Vector3 point = Find("Camera").GetComponent<CameraController_v2>().GetPosition(right, new Vector3(1, 2, 3), 4);
        Assert.Equal("(5.00, 2.00, 3.00)", point.ToString());
        Engine.Open("TrackScene");
        point = Find("Camera").GetComponent<CameraController_Script>().GetPosition(right, new Vector3(1, 2, 3), 4);
        Assert.Equal("(5.00, 2.00, 3.00)", point.ToString());
    }
}
