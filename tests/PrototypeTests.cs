/*
 * Opens TrackScene before every test, then drives the car with held keys and checks the saved lap
 * time, the reload key, the dropped nodes, the corner measurement and the AI's node loop.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>TrackScene: PlayerController_Script, HighScoreController, PlaceNodeController,
/// CornerController, AIScript and CameraController_Script.</summary>
public class PrototypeTests : GameTest
{
    public PrototypeTests()
    {
        Engine.Open("TrackScene");
    }

    [Fact]
    public void LapCountsWholeSecondsAndSavesThemAsAlexThenOpensTheFinishScene()
    {
        // 217 frames up the straight, then 90 with D held, turn the car to face back along the
        // track, a heading of ±180.
        Run(217, W);
        Run(90, W, D);
        Assert.Equal(180, System.Math.Abs(Heading), 0);
        RunUntil(() => Engine.Scene == PlayerStats.FinishSceneName, 300, W);
        // The lap's whole seconds, 8, are saved under the fixed name Alex and also logged as a
        // bare number.
        Assert.Equal(new[] { ("Alex", 8) }, Saved());
        Assert.Equal("8", log.Last(line => int.TryParse(line, out _)));
    }

    [Fact]
    public void RReloadsTrackScene()
    {
        Run(70, W);
        Assert.True(Car.position.z > 10);
        Run(1, KeyCode.R);
        Assert.Equal(("TrackScene", 0f), (Engine.Scene, Car.position.z));
    }

    [Fact]
    public void NodesAreDroppedUnderNodeGroupEachTimeTheCarMovesFartherThanTheDistance()
    {
        Run(200, W);
        Transform group = Find("NodeGroup").transform;
        Assert.True(group.childCount >= 5);
        for (int i = 0; i < group.childCount; i++)
        {
            Assert.Equal("Node" + i, group.GetChild(i).name);
            // Each node is named by its index under NodeGroup and lies 10 to 11 from the one
            // before it.
            if (i > 0) Assert.InRange(Vector3.Distance(group.GetChild(i - 1).position, group.GetChild(i).position), 10, 11);
        }
    }

    [Fact]
    public void CornerMeasuresItsDegreeAndArcLengthOnEitherSide()
    {
        Run(1);
        CornerController corner = Find("CornerOrigin").GetComponent<CornerController>();
        // These values fit an arc of radius 15: 180/360 × 2π × 15 = 15π. A 90° corner gives 7.5π
        // whichever side it turns to.
        Assert.Equal((180f, 15 * Mathf.PI), (corner.degree, corner.arcLength));

        Engine.Open("TrackScene");
        // Turning CornerOrigin 90° about y before the first frame makes the measured angle −90,
        // and TurnStart takes the same degree and arc length.
        Find("CornerOrigin").transform.Rotate(new Vector3(0, 90, 0));
        Run(1);
        corner = Find("CornerOrigin").GetComponent<CornerController>();
        TurnTriggerController trigger = Find("TurnStart").GetComponent<TurnTriggerController>();
        Assert.Equal(-90, corner.degree, 3);
        Assert.Equal(7.5f * Mathf.PI, corner.arcLength, 3);
        Assert.Equal((corner.degree, corner.arcLength), (trigger.degree, trigger.arcLength));
    }

    [Fact]
    public void AiScriptLoopsBackToTheFirstNodeAfterTheLast()
    {
        // Over 1800 frames, the first five distinct targets show the AI going from node 2 back to
        // node 0.
        Assert.Equal(new[] { 0, 1, 2, 0, 1 }, Targets(Find("AI").transform, 1800).Take(5));
    }
}
