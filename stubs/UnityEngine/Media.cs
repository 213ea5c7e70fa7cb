// Stands in for the Unity engine: audio, lights, renderers and materials, sprites, the screen and the
// application's data folder. There is no device: each keeps the state the scripts set and read.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A blank clip of lengthSamples / frequency seconds.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool loop;
        public bool playOnAwake = true;
        public float volume = 1;
        public float pitch = 1;
        public float time;

        public bool isPlaying { get; internal set; }

        public void Play()
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        /// <summary>A source set to play on awake starts whenever its object becomes active.</summary>
        internal override void Enable()
        {
            base.Enable();
            if (playOnAwake && clip != null) Play();
        }

        /// <summary>Time runs while playing; a clip that is not looping stops at its end.</summary>
        internal void Advance(float seconds)
        {
            if (!isPlaying || clip == null) return;
            time += seconds;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }

    public class Light : Component
    {
        public float intensity = 1;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public void SetColor(string name, Color value)
        {
            colors[name] = value;
        }

        public Color GetColor(string name)
        {
            return colors.GetValueOrDefault(name);
        }
    }

    public class MeshRenderer : Component
    {
        public Material[] materials = new Material[0];

        public Material material => materials[0];
    }

    public class Sprite : Object
    {
    }

    public struct Resolution
    {
        public int width;
        public int height;
    }

    public static class Screen
    {
        /// <summary>The display: 1366x768.</summary>
        public static Resolution currentResolution => new Resolution { width = 1366, height = 768 };

        public static int width { get; private set; } = 1366;
        public static int height { get; private set; } = 768;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        internal static string dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "DefaultCompany", "RacingGame");

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(dataPath);
                return dataPath;
            }
        }
    }
}
