/*
 * Opens the level-one race before every test and drives it frame by frame with held keys. The
 * tests read HUD texts, the car's and AI's transforms, the start ring's emission colours and the
 * car's playing audio. Countdown covers the frames before the car can move. DriveIntoTheSign and
 * the tests' own frame counts steer to fixed places on the track, so changes to speeds, turn rates
 * or the layout move these counts.
 */
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The level-one race, TrackScene_v6, driven by PlayerController_v7.</summary>
public class RaceTests : GameTest
{
    public RaceTests()
    {
        Engine.Open(PlayerStats.MainSceneName);
    }

    private static bool[] StartLights()
    {
        MeshRenderer[] renderers = Find("StartRing").GetComponentsInChildren<MeshRenderer>();
        // The first renderer shows its light through its second material and the others through
        // their main one. A light counts as on when the blue of its emission is above zero.
        return renderers.Select((r, i) => (i == 0 ? r.materials[1] : r.material).GetColor("_EmissionColor").b > 0).ToArray();
    }

    /// <summary>Up the lane after the countdown, a touch of D, and into the Sign.</summary>
    private static void DriveIntoTheSign()
    {
        Countdown();
        // 190 frames up the lane and a 10-frame touch of D aim the car at the Sign. The crash is
        // taken to have happened once Car goes inactive, within 60 more frames.
        Run(190, W);
        Run(10, W, D);
        RunUntil(() => !Find("Car").activeInHierarchy, 60, W);
    }

    /// <summary>
    /// Only sources that are playing are matched, by clip name prefix, so null means the clip is
    /// stopped or absent.
    /// </summary>
    private static AudioSource Playing(string clip) => Find("Car").GetComponentsInChildren<AudioSource>().FirstOrDefault(s => s.isPlaying && s.clip.name.StartsWith(clip));

    [Fact]
    public void CountdownLightsTheRingOneBySecondAndOnlyThenLetsTheCarDrive()
    {
        // The prepare sound still plays at frame 149 and has stopped by 175. The lights then move
        // on one every 50 frames.
        Run(149, W);
        Assert.NotNull(Playing("prepare"));
        Run(26, W);
        Assert.Null(Playing("prepare"));
        Assert.Equal(new[] { false, true, false, false }, StartLights());
        Run(50, W);
        Assert.Equal(new[] { false, false, true, false }, StartLights());
        Run(50, W);
        Assert.Equal(new[] { false, false, false, true }, StartLights());
        // At frame 225 the car has not moved though W has been held throughout. By 260 all four
        // lights are lit, the music plays and the car has moved.
        Assert.Equal(0, Car.position.z);
        Assert.Null(Playing("music"));
        Run(35, W);
        Assert.Equal(new[] { true, true, true, true }, StartLights());
        Assert.NotNull(Playing("music"));
        Assert.True(Car.position.z > 0);
    }

    [Fact]
    public void DrivingReachesEachGearsTopSpeedAndTurnsWithTheKeys()
    {
        Countdown();
        Run(100, W);
        // 100 frames of W reach the low gear's top of 25. E switches up, and the high gear tops
        // out at 40.
        Assert.Equal((25f, "gear_low"), (Speed, Find("GearImage").GetComponent<Image>().sprite.name));
        Run(1, E, W);
        Run(100, W);
        Assert.Equal((40f, "gear_high"), (Speed, Find("GearImage").GetComponent<Image>().sprite.name));
        Run(10, W, D);
        // At top speed in high gear, 10 frames of D turn the car 12°, and 10 frames of A bring it
        // back to 0.
        Assert.Equal(12, Heading, 2);
        Run(10, W, A);
        Assert.Equal(0, Heading, 2);
    }

    [Fact]
    public void OrangeStripSetsTheSidelineTurnRateAndTopSpeedUntilTheCarIsBackOnTheRoad()
    {
        Countdown();
        Run(100, W);
        Run(10, W, A);
        // A 10-frame left turn carries the car onto the orange strip, past x = −5.
        RunUntil(() => Car.position.x < -5, 100, W);
        // 18° back at 45°/s, not the low gear's 90°/s
        Run(20, W, D);
        Assert.Equal(0, Heading, 1);
        Run(50, W);
        Assert.InRange(Car.position.x, -8, -4);
        // On the strip the top speed is 10. Once the car is steered back past x = −3, it climbs
        // above 15 within 20 frames.
        Assert.Equal(10, Speed);
        Run(20, W, D);
        RunUntil(() => Car.position.x > -3, 100, W);
        Run(20, W);
        Assert.True(Speed > 15);
    }

    [Fact]
    public void CameraCatchesUpWithTheStoppedCarWithinSeconds()
    {
        Countdown();
        Run(100, W);
        Run(400);
        // After 400 frames with no key the car has stopped, and the camera sits 6 to 8 behind it
        // in z.
        Assert.InRange(Find("Camera").transform.position.z, Car.position.z - 8, Car.position.z - 6);
    }

    [Fact]
    public void CornerTriggerTurnsTheCarUntilTheStraight()
    {
        Countdown();
        TurnTriggerController corner = Find("TurnStart").GetComponent<TurnTriggerController>();
        Assert.Equal((180f, 15 * Mathf.PI), (corner.degree, corner.arcLength));
        // The heading first turns positive when the corner trigger starts turning the car, at z
        // 147 to 148.
        RunUntil(() => Heading > 0, 400, W);
        Assert.InRange(Car.position.z, 147, 148);
        Run(24, W);
        // 180° × support 1 × (0.1 + (1 - 25/40) × 1.2) over the 15π arc, 0.5 a frame for 25 frames
        Assert.Equal(99 * 12.5f / (15 * Mathf.PI), Heading, 1);
        // Once the car is back below z 140 the turn is over, so 20 more frames leave the heading
        // unchanged.
        RunUntil(() => Car.position.z < 140, 300, W);
        float heading = Heading;
        Run(20, W);
        Assert.Equal(heading, Heading);
    }

    [Fact]
    public void MarkerKeyDropsAMarkerAndPrintsThePositionAndRReloadsTheRace()
    {
        Countdown();
        Run(50, W);
        Run(1, KeyCode.I, W);
        GameObject marker = Find("Marker");
        // Positions are compared as printed, so they need only match to the precision ToString
        // shows.
        Assert.Equal(Car.position.ToString(), marker.transform.position.ToString());
        Assert.Contains(Car.position.ToString(), log);
        Run(1, KeyCode.R);
        Assert.Equal(0, Car.position.z);
        // R reloads the scene, so the marker is gone from the engine's objects.
        Assert.DoesNotContain(marker, Engine.Objects);
    }

    [Fact]
    public void HudShowsTimeLeftLapTimeSpeedScoreAndTheSavedHighScore()
    {
        Save(("Ann", 300), ("Bo", 20));
        Engine.Open(PlayerStats.MainSceneName);
        Run(1);
        // Before the countdown, Time shows 90, LapTime 0'00 and HighScore the best saved entry,
        // 300, over Bo's 20.
        Assert.Equal(("90", "0'00", "300", "0"), (TextOf("Time"), TextOf("LapTime"), TextOf("HighScore"), TextOf("Score")));
        Countdown();
        // After a real 1.1 s pause and 50 driving frames, Time has dropped by one and LapTime
        // shows one whole second plus two digits.
        Thread.Sleep(1100);
        Run(50, W);
        Assert.Equal("89", TextOf("Time"));
        Assert.Matches("^1'[0-9][0-9]$", TextOf("LapTime"));
        Assert.InRange(Speed, 14, 15);
        Assert.InRange(int.Parse(TextOf("Score")), 1, 299);
        Assert.Equal("300", TextOf("HighScore"));
        Run(300, W);
        // Once the score passes the saved 300, the HighScore text follows it.
        Assert.True(int.Parse(TextOf("Score")) > 300);
        Assert.Equal(TextOf("Score"), TextOf("HighScore"));
    }

    [Fact]
    public void SignCrashShattersTheCarAndBringsItBackWhereTheWreckStopped()
    {
        DriveIntoTheSign();
        Assert.Equal(1, PlayerStats.DeathCount);
        Assert.False(Find("Sign").activeInHierarchy);
        GameObject wreck = Find("ShatteredCar(Clone)");
        Run(95);
        // The wreck flies apart for 1 s, holds for 0.5 s and comes back together in 0.6 s.
        Assert.False(Find("Car").activeInHierarchy);
        string stop = wreck.transform.position.ToString();
        // The 95 + 15 frames span the 2.1 s sequence. The car returns where the wreck stopped, and
        // the wreck is removed.
        Run(15);
        Assert.True(Find("Car").activeInHierarchy);
        Assert.Equal(stop, Car.position.ToString());
        Assert.DoesNotContain(wreck, Engine.Objects);
        // Just after the return, the headlight and music are still fading in. 50 frames later they
        // have reached 1 and 0.6.
        Assert.InRange(Find("Headlight").GetComponent<Light>().intensity, 0.05f, 0.5f);
        Assert.InRange(Playing("music").volume, 0.03f, 0.3f);
        Run(50, W);
        Assert.Equal((1f, 0.6f), (Find("Headlight").GetComponent<Light>().intensity, Playing("music").volume));
        float z = Car.position.z;
        Run(10, W);
        Assert.True(Car.position.z > z);
    }

    [Fact]
    public void HitAiShattersAndComesBackWithItsLightsFadingInBeforeItMovesOn()
    {
        Countdown();
        Run(170, W);
        Run(20, W, A);
        // The left turn takes the car into the AI. The hit shows as the AI going inactive while
        // ShatteredAI appears.
        RunUntil(() => !Find("AI").activeInHierarchy, 60, W);
        Assert.Equal(1, PlayerStats.DeathCount);
        Assert.True(Find("ShatteredAI(Clone)").activeInHierarchy);
        Run(95);
        Assert.False(Find("AI").activeInHierarchy);
        RunUntil(() => Find("AI").activeInHierarchy, 15);
        Assert.Contains("True", log);
        string back = Find("AI").transform.position.ToString();
        // For 25 frames after its return the AI stays put while AILight fades in, reaching about
        // 0.52. It moves on by the time the light reaches 1.
        Run(25);
        Assert.Equal(back, Find("AI").transform.position.ToString());
        Assert.Equal(0.52f, Find("AILight").GetComponent<Light>().intensity, 2);
        Run(30);
        Assert.Equal(1, Find("AILight").GetComponent<Light>().intensity);
        Assert.NotEqual(back, Find("AI").transform.position.ToString());
    }

    [Fact]
    public void CleanLapQualifiesAndOpensLevelTwoWithTheScore()
    {
        Countdown();
        Run(335, W);
        Run(65, W, D);
        // Qualified! appears only on a lap without a crash. After it, the car slows and the music
        // drops before level two opens.
        RunUntil(() => TextOf("Qualified") == "Qualified!", 300, W);
        Assert.Equal("Aquired One-Time\nTurbo Boost (Q)", TextOf("BoostTip"));
        float speed = Speed;
        Run(5, W);
        Assert.True(Speed < speed);
        Assert.True(Playing("music").volume < 0.6f);
        string score = TextOf("Score");
        RunUntil(() => Engine.Scene == PlayerStats.LevelTwoSceneName, 100, W);
        Assert.Equal((1, 0), (PlayerStats.Level, PlayerStats.DeathCount));
        Assert.InRange(PlayerStats.LapTime, 1, 90000);
        Run(1);
        // The Score text on level two's first frame equals the one shown when leaving level one.
        Assert.Equal(score, TextOf("Score"));
    }

    [Fact]
    public void LapWithACrashEndsOnTheFinishScene()
    {
        DriveIntoTheSign();
        Run(200);
        // After the crash, pressing T leaves Qualified empty, and the finish scene opens within 10
        // frames.
        Run(1, T);
        Assert.Equal("", TextOf("Qualified"));
        RunUntil(() => Engine.Scene == PlayerStats.FinishSceneName, 10);
        Assert.Equal(1, PlayerStats.DeathCount);
    }

    [Fact]
    public void RingLightsOnlyWhenPassedAtSpeedAndGoesDarkOnLeaving()
    {
        Countdown();
        Assert.True(PassRing(() => Run(1, W)));
        Engine.Open(PlayerStats.MainSceneName);
        Countdown();
        Run(50, W);
        // This pass drives with W in only one frame of every three, too slowly for the ring to
        // light.
        Assert.False(PassRing(() => { Run(1, W); Run(2); }));
    }

    [Fact]
    public void AiHeadsForEachNodeInTurnAndKeepsToTheLast()
    {
        // This AI stops at its last node instead of looping, ending within 0.5 of Waypoint2.
        Assert.Equal(new[] { 0, 1, 2 }, Targets(Find("AI").transform, 1200));
        Assert.True(Vector3.Distance(Find("AI").transform.position, Find("Waypoint2").transform.position) < 0.5f);
    }
}
