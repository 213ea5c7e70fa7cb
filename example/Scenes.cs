// Does the Unity host's part: builds, in code, each scene the game's scripts name, with the
// serialized values an inspector would hold and blank placeholder art (clips, sprites, materials).
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    public static void Register()
    {
        Engine.Register(PlayerStats.MenuSceneName, () => Obj("LoadingScreen").AddComponent<LoadingScreenController>());
        Engine.Register(PlayerStats.MainSceneName, () => Race(false));
        Engine.Register(PlayerStats.LevelTwoSceneName, () => Race(true));
        Engine.Register(PlayerStats.FinishSceneName, Finish);
        Engine.Register("TrackScene", Prototype);
        Engine.Register("TrackScene_v2", Version2);
        Engine.Register("TrackScene_v4", Version4);
    }

    /// <summary>
    /// The track, seen from above (x right, z ahead), shared by every race scene. The car starts at
    /// the origin facing +z on the Road (x -20..80, z -25..175, below the strip), crosses Finish
    /// (z 9..11, x -10..70) and goes up the left lane past the Orange strip (x -8..-4, z 30..110),
    /// the Ring (z 70) and the Sign (x 4..6, z 99..101). TurnStart (x -5..5, z 149..151) starts a
    /// right-hand U-turn about CornerOrigin (15, 0, 150); StraightStart (x 5..55, z 145..147) ends it
    /// on the way back down, and Finish again ends the lap.
    /// </summary>
    private static (GameObject origin, GameObject turnStart, GameObject straightStart) Track()
    {
        Box(Obj("Finish", 30, 0, 10, "Finish"), 80, 4, 2, true);
        Box(Obj("Orange", -6, -1, 70, "Orange"), 4, 0.2f, 80, false);
        Box(Obj("Road", 30, -1.2f, 75), 100, 0.2f, 200, false);
        Box(Obj("Sign", 5, 0, 100, "Sign"), 2, 4, 2, true);
        GameObject ring = Obj("Ring", 0, 1, 70, "Ring");
        Box(ring, 6, 6, 1, true);
        Add<MeshRenderer>(Obj("RingMesh", 0, 1, 70, parent: ring), "materials", new[] { new Material(), new Material() });
        ring.AddComponent<RingLightEffect>();

        GameObject origin = Obj("CornerOrigin", 15, 0, 150);
        origin.transform.Rotate(new Vector3(0, 180, 0));
        GameObject turnStart = Obj("TurnStart", 0, 0, 150, "TurnStart");
        GameObject straightStart = Obj("StraightStart", 30, 0, 146, "StraightStart");
        Box(turnStart, 10, 4, 2, true);
        Box(straightStart, 50, 4, 2, true);
        Add<TurnTriggerController>(turnStart, "origin", origin, "straightStartTrigger", straightStart, "supportRatio", 1f);
        return (origin, turnStart, straightStart);
    }

    /// <summary>The player's car at the start, tagged Player, with a headlight.</summary>
    private static GameObject Car()
    {
        GameObject car = Obj("Car", 0, 0, 0, "Player");
        // Tall enough that the road ray, cast from 2 above the car, starts inside it.
        Box<CharacterController>(car, 2, 5, 4, false);
        Obj("Headlight", 0, 1, 2, parent: car).AddComponent<Light>();
        return car;
    }

    /// <summary>An opponent left of the track, starting at (-12, 0, 0), and its Path of three AINodes
    /// at (-12, 0, 40), (-16, 0, 80) and (-12, 0, 120).</summary>
    private static GameObject Opponent(out GameObject path)
    {
        path = Obj("Path");
        for (int i = 0; i < 3; i++) Box(Obj("Waypoint" + i, i == 1 ? -16 : -12, 0, 40 * (i + 1), "AINodes", path), 4, 4, 4, true);
        GameObject ai = Obj("AI", -12, 0, 0, "Enemy");
        Box(ai, 2, 2, 4, true);
        Obj("AILight", 0, 1, 0, parent: ai).AddComponent<Light>();
        return ai;
    }

    /// <summary>A shattered copy, kept as a prefab: a CharacterController, the shatter script and four shards.</summary>
    private static GameObject Wreck<T>(string name) where T : MonoBehaviour, new()
    {
        GameObject wreck = Obj(name);
        Box<CharacterController>(wreck, 2, 5, 4, false);
        Add<T>(wreck, "shatterDuration", 1f, "pauseDuration", 0.5f, "returnDuration", 0.6f, "shatteringRangeMin", 1.5f,
            "shatteringRangeMax", 3f, "shatterClip", Clip("shatter", 1), "shatterReverseClip", Clip("shatterReverse", 0.6f));
        for (int i = 0; i < 4; i++) Obj("Shard" + i, i % 2 - 0.5f, 0.5f, i / 2 - 0.5f, parent: wreck);
        return Engine.Prefab(wreck);
    }

    private static T Camera<T>(GameObject car) where T : MonoBehaviour, new()
    {
        return Add<T>(Obj("Camera", 0, 2, -6), "targetToFollow", car);
    }

    private static CanvasUIController Hud(GameObject canvas)
    {
        return Add<CanvasUIController>(canvas, "time", Label(canvas, "Time"), "lapTime", Label(canvas, "LapTime"),
            "highScore", Label(canvas, "HighScore"), "score", Label(canvas, "Score"), "gear", Label(canvas, "Gear"), "speed", Label(canvas, "Speed"));
    }

    /// <summary>The gear settings and HUD that PlayerController_v4, _v6 and _v7 share.</summary>
    private static void Gears(Component driver, GameObject canvas)
    {
        Set(driver, "acceleration", 15f, "normalFriction", 8f, "gearShiftFriction", 30f, "endSlideFriction", 25f, "maxLapTime", 90,
            "lowGearRotateDegree", 90f, "lowGearMaxSpeed", 25f, "highGearRotateDegree", 60f, "highGearMaxSpeed", 40f,
            "sidelineRotateDegree", 45f, "sidelineMaxSpeed", 10f, "canvasUI", Hud(canvas),
            "ui_sprite1", new Sprite { name = "gear_low" }, "ui_sprite2", new Sprite { name = "gear_high" },
            "ui_gear", Obj("GearImage", parent: canvas).AddComponent<Image>(), "clipMusic", Clip("music", 120), "clipEngine", Clip("engine", 2));
    }

    /// <summary>TrackScene_v6 (level one, PlayerController_v7) and TrackScene_v7 (level two,
    /// PlayerController_v6 with the turbo boost).</summary>
    private static void Race(bool levelTwo)
    {
        Track();
        GameObject car = Car();
        GameObject canvas = Obj("Canvas");
        Text boostTip = Label(canvas, "BoostTip");
        Component driver = levelTwo
            ? Add<PlayerController_v6>(car, "boostTime", 2f, "turboRotateDegree", 50f, "turboeMaxSpeed", 60f, "normalAcceleration", 15f,
                "turboAcceleration", 40f, "ui_sprite_turbo", new Sprite { name = "turbo" })
            : Add<PlayerController_v7>(car, "boostTipText", boostTip);
        Gears(driver, canvas);

        GameObject startRing = Obj("StartRing", 0, 4, 5);
        Add<MeshRenderer>(startRing, "materials", new[] { new Material(), new Material() });
        for (int i = 1; i <= 3; i++) Add<MeshRenderer>(Obj("StartLight" + i, 2 * i - 4, 6, 5, parent: startRing), "materials", new[] { new Material() });

        Set(driver, "cameraController", Camera<CameraController_v2>(car),
            "shatteredCar", Wreck<PlayerShatterController>("ShatteredCar"), "breakTime", 1f, "recoverTime", 1f,
            "qualifiedText", Label(canvas, "Qualified"), "startRing", startRing, "clipCountDown", Clip("countDown", 3));
        for (int i = 1; i <= 5; i++) Set(driver, "clipPrepare" + i, Clip("prepare" + i, 0.5f + 0.5f * i));

        Add<AiController>(Opponent(out GameObject path), "shatteredAI", Wreck<AIShatterController>("ShatteredAI"), "Path", path,
            "speed", 8f, "breakTime", 1f, "recoverTime", 1f);
    }

    /// <summary>FinishScene: the score, instruction, rank and analytics Texts and the name field.</summary>
    private static void Finish()
    {
        GameObject screen = Obj("FinishScreen");
        Add<FinishScreenController>(screen, "highscoreText", Label(screen, "Score"), "instructionText", Label(screen, "Instruction"),
            "rankInfoText", Label(screen, "Rank"), "analyticsText", Label(screen, "Analytics"),
            "playerInput", Obj("Name", parent: screen).AddComponent<InputField>());
    }

    /// <summary>TrackScene: the prototype car, its lap counter and route recorder, a looping AI and a
    /// measured corner.</summary>
    private static void Prototype()
    {
        var (origin, turnStart, straightStart) = Track();
        Add<CornerController>(origin, "turnStartTrigger", turnStart, "straightStartTrigger", straightStart);
        GameObject car = Car();
        Add<PlayerController_Script>(car, "rotationSpeed", 5f);
        car.AddComponent<HighScoreController>();
        Add<PlaceNodeController>(car, "Node", Engine.Prefab(Obj("Node")), "NodeGroup", Obj("NodeGroup"), "distanceBetweenNode", 10f);
        Camera<CameraController_Script>(car);
        Add<AIScript>(Opponent(out GameObject path), "Path", path, "speed", 8f);
    }

    /// <summary>TrackScene_v2: PlayerController_v2 with its five Texts.</summary>
    private static void Version2()
    {
        Track();
        GameObject car = Car();
        GameObject canvas = Obj("Canvas");
        Add<PlayerController_v2>(car, "acceleration", 15f, "friction", 8f, "rotateDegreeP", 15f, "gear", Label(canvas, "Gear"),
            "time", Label(canvas, "Time"), "lapTime", Label(canvas, "LapTime"), "highScore", Label(canvas, "HighScore"), "score", Label(canvas, "Score"));
        Camera<CameraController_v2>(car);
    }

    /// <summary>TrackScene_v4: PlayerController_v4 with gears, the HUD and music.</summary>
    private static void Version4()
    {
        Track();
        GameObject car = Car();
        Gears(car.AddComponent<PlayerController_v4>(), Obj("Canvas"));
        Camera<CameraController_v2>(car);
    }

    private static GameObject Obj(string name, float x = 0, float y = 0, float z = 0, string tag = "Untagged", GameObject parent = null)
    {
        GameObject go = new GameObject { name = name, tag = tag };
        go.transform.parent = parent?.transform;
        go.transform.position = new Vector3(x, y, z);
        return go;
    }

    private static T Box<T>(GameObject go, float width, float height, float length, bool trigger) where T : Collider, new()
    {
        T box = go.AddComponent<T>();
        box.size = new Vector3(width, height, length);
        box.isTrigger = trigger;
        return box;
    }

    private static Collider Box(GameObject go, float width, float height, float length, bool trigger)
    {
        return Box<Collider>(go, width, height, length, trigger);
    }

    private static Text Label(GameObject canvas, string name)
    {
        return Obj(name, parent: canvas).AddComponent<Text>();
    }

    private static AudioClip Clip(string name, float seconds)
    {
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    private static T Add<T>(GameObject go, params object[] fields) where T : Component, new()
    {
        T component = go.AddComponent<T>();
        Set(component, fields);
        return component;
    }

    /// <summary>Sets serialized fields by name, as Unity does from a scene: pairs of name and value.</summary>
    private static void Set(Component component, params object[] fields)
    {
        for (int i = 0; i < fields.Length; i += 2)
        {
            FieldInfo field = component.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingFieldException(component.GetType().Name, (string)fields[i]);
            field.SetValue(component, fields[i + 1]);
        }
    }
}
