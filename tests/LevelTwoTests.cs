/*
 * Runs level two and reads the gear sprite's name and the speed text after set numbers of frames.
 * Most tests set PlayerStats.Level to 1, the level at which Q gives the one-time boost.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>TrackScene_v7, level two, driven by PlayerController_v6 with its turbo boost.</summary>
public class LevelTwoTests : GameTest
{
    private static string GearSprite => Find("GearImage").GetComponent<Image>().sprite.name;

    [Fact]
    public void QBoostsOnceForTheBoostTimeThenTogglesTheGear()
    {
        PlayerStats.Level = 1;
        Engine.Open(PlayerStats.LevelTwoSceneName);
        Countdown();
        // With Level 1, Q sets the turbo sprite at once and lifts the speed past 40 within 60
        // frames. Within 105 frames the speed is under 60 and the sprite is back to gear_low,
        // after which Q only toggles the gear.
        Run(50, W);
        Run(1, Q, W);
        Assert.Equal("turbo", GearSprite);
        Run(60, W);
        Assert.True(Speed > 40);
        Assert.Equal("turbo", GearSprite);
        Run(45, W);
        Assert.Equal("gear_low", GearSprite);
        Assert.True(Speed < 60);
        // The gear changes after the frame's road check, so the sprite follows a frame later.
        Run(1, Q, W);
        Run(1, W);
        Assert.Equal("gear_high", GearSprite);
        Run(1, Q, W);
        Run(1, W);
        Assert.Equal("gear_low", GearSprite);
    }

    [Fact]
    public void CrossingFinishWhileBoostedEndsTheRace()
    {
        PlayerStats.Level = 1;
        Engine.Open(PlayerStats.LevelTwoSceneName);
        Countdown();
        Run(335, W);
        Run(65, W, D);
        // The turn mirrors CleanLap. Q is then pressed on the way back, below z 30, so the car is
        // boosted when it crosses Finish.
        RunUntil(() => Car.position.z < 30, 300, W);
        Run(1, Q, W);
        RunUntil(() => Engine.Scene == PlayerStats.FinishSceneName, 200, W);
    }

    [Fact]
    public void QDoesNothingAtLevelZero()
    {
        Engine.Open(PlayerStats.LevelTwoSceneName);
        Countdown();
        Run(50, W);
        Run(1, Q, W);
        Run(100, W);
        // At Level 0, Q leaves the low gear and its top speed of 25 unchanged.
        Assert.Equal(("gear_low", 25f), (GearSprite, Speed));
    }

    [Fact]
    public void LevelTwoLapOpensTheFinishSceneWithTheScoreCarriedOn()
    {
        PlayerStats.Level = 1;
        PlayerStats.Score = 500;
        Engine.Open(PlayerStats.LevelTwoSceneName);
        Run(1);
        Assert.Equal("500", TextOf("Score"));
        Countdown();
        CleanLap();
        RunUntil(() => Engine.Scene == PlayerStats.FinishSceneName, 100);
        // The score starts from the 500 carried in and has grown by the end of the lap.
        Assert.True(PlayerStats.Score > 500);
    }
}
