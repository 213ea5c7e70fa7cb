// Does the Unity host's part: opens a scene and runs frames, 50 a second, with the keys read from
// standard input. A line "N KEY..." runs N frames holding those keys; "type TEXT" runs one frame in
// which TEXT is typed. After each line it prints one status line.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Register();
        Engine.Opened += scene => Console.WriteLine("scene " + scene);
        Engine.Open(args.Length > 0 ? args[0] : PlayerStats.MenuSceneName);
        Stopwatch clock = Stopwatch.StartNew();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            bool typing = words[0] == "type";
            int frames = typing ? 1 : int.Parse(words[0]);
            KeyCode[] keys = typing ? new KeyCode[0] : words.Skip(1).Select(Enum.Parse<KeyCode>).ToArray();
            for (int i = 0; i < frames; i++)
            {
                Engine.Step(keys, typing ? line.TrimStart().Substring(5) : null);
                int wait = Engine.Frame * 20 - (int)clock.ElapsedMilliseconds;
                if (wait > 0) Thread.Sleep(wait);
            }
            Console.WriteLine(Status());
        }
    }

    /// <summary>Scene, frame, screen, the Player's position and heading, then every active Text and Image.</summary>
    private static string Status()
    {
        string status = Engine.Scene + " frame " + Engine.Frame + " screen " + Screen.width + "x" + Screen.height;
        foreach (GameObject go in Engine.Objects.Where(go => go.activeInHierarchy))
        {
            if (go.tag == "Player") status += " Player " + go.transform.position + " heading " + go.transform.localEulerAngles.y.ToString("F1", CultureInfo.InvariantCulture);
            Text text = go.GetComponent<Text>();
            if (text != null) status += " " + go.name + "=\"" + text.text.Replace("\n", "\\n") + "\"";
            Image image = go.GetComponent<Image>();
            if (image != null) status += " " + go.name + "=" + image.sprite?.name;
        }
        return status;
    }
}
