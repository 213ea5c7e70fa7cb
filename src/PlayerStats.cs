/*
 * Static store for scene names and per-run values that persist across scene loads. The loading
 * screen zeroes DeathCount, Score and Level, the finish screen reads Score and DeathCount, and
 * cameras and screens load scenes by these names. Each property is a plain get and set with no
 * checks.
 */
using UnityEngine;

public static class PlayerStats
{
    public static string MainSceneName = "TrackScene_v6";
    public static string LevelTwoSceneName = "TrackScene_v7";
    public static string MenuSceneName = "MenuTrackScene";
    public static string FinishSceneName = "FinishScene";

    private static int score;

    private static int deathCount;
    private static int sidelineCount;
    private static int level;

    private static float lapTime;

    public static int Level
    {
        get { return level; }
        set { level = value; }
    }

    public static int Score
    {
        get { return score; }
        set { score = value; }
    }

    public static float LapTime
    {
        get { return lapTime; }
        set { lapTime = value; }
    }

    public static int DeathCount
    {
        get { return deathCount; }
        set { deathCount = value; }
    }

    public static int SidelineCount
    {
        get { return sidelineCount; }
        set { sidelineCount = value; }
    }
}
