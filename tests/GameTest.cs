using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine stand-in keeps one scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the game as the example does: its scenes, and frames with the keys held.</summary>
public abstract class GameTest : IDisposable
{
    protected const KeyCode W = KeyCode.W, A = KeyCode.A, D = KeyCode.D, E = KeyCode.E, Q = KeyCode.Q, T = KeyCode.T;
    protected readonly List<string> log = new List<string>();
    private readonly string dataPath = Directory.CreateTempSubdirectory().FullName;

    protected GameTest()
    {
        Engine.DataPath = dataPath;
        Engine.Log = log.Add;
        Scenes.Register();
        PlayerStats.Score = 0;
        PlayerStats.DeathCount = 0;
        PlayerStats.Level = 0;
    }

    public void Dispose()
    {
        Engine.Log = Console.WriteLine;
        Directory.Delete(dataPath, true);
    }

    protected string SavePath => Path.Combine(dataPath, "localHighscore.dat");

    protected static void Run(int frames, params KeyCode[] keys)
    {
        for (int i = 0; i < frames; i++) Engine.Step(keys);
    }

    /// <summary>Runs frames until the condition holds, at most the given number.</summary>
    protected static void RunUntil(Func<bool> condition, int most, params KeyCode[] keys)
    {
        for (int i = 0; i < most && !condition(); i++) Engine.Step(keys);
        Assert.True(condition());
    }

    protected static GameObject Find(string name) => Engine.Objects.Last(go => go.name == name);
    protected static string TextOf(string name) => Find(name).GetComponent<Text>().text;
    protected static Transform Car => Find("Car").transform;
    protected static float Speed => float.Parse(TextOf("Speed"));
    /// <summary>The car's heading in degrees, right of +z positive, in (-180, 180].</summary>
    protected static float Heading => Car.localEulerAngles.y > 180 ? Car.localEulerAngles.y - 360 : Car.localEulerAngles.y;

    /// <summary>The countdown of the race scenes: the car drives from frame 300 or so.</summary>
    protected static void Countdown() => Run(310);

    /// <summary>The README's clean lap of TrackScene_v6 after the countdown: up the left lane in low
    /// gear, the U-turn with D held, and back down through Finish.</summary>
    protected static void CleanLap()
    {
        Run(335, W);
        Run(65, W, D);
        Run(300, W);
    }

    /// <summary>Drives up through the Ring, one frame function at a time, and says whether it lit up
    /// on the way; it is dark again once the car has left it.</summary>
    protected static bool PassRing(Action frame)
    {
        bool lit = false;
        for (int i = 0; i < 600 && Car.position.z < 75; i++)
        {
            frame();
            lit |= RingGlow() > 0;
        }
        Assert.True(Car.position.z >= 75);
        Assert.Equal(0, RingGlow());
        return lit;
    }

    private static float RingGlow() => Find("RingMesh").GetComponent<MeshRenderer>().materials[1].GetColor("_EmissionColor").r;

    /// <summary>Over the frames, the nodes of Path that the AI heads for, in turn.</summary>
    protected static List<int> Targets(Transform ai, int frames)
    {
        Transform path = Find("Path").transform;
        List<int> targets = new List<int>();
        for (int frame = 0; frame < frames; frame++)
        {
            Run(1);
            int target = Enumerable.Range(0, path.childCount)
                .Where(i => Vector3.Distance((path.GetChild(i).position - ai.position).normalized, ai.forward) < 0.01f)
                .OrderBy(i => Vector3.Distance(path.GetChild(i).position, ai.position)).DefaultIfEmpty(-1).First();
            if (target >= 0 && (targets.Count == 0 || targets[^1] != target)) targets.Add(target);
        }
        return targets;
    }

    protected void Save(params (string name, int score)[] entries)
    {
        using FileStream file = File.Create(SavePath);
        HighScoreData.WriteList(file, entries.Select(e => new HighScoreData(e.name, e.score)).ToList());
    }

    protected List<(string, int)> Saved()
    {
        using FileStream file = File.OpenRead(SavePath);
        return HighScoreData.ReadList(file).Select(e => (e.name, e.score)).ToList();
    }
}
