// Stands in for the Unity engine's player loop, for the host program: it registers a builder per
// scene, opens scenes, steps frames with the keys held, and keeps prefabs out of the scene.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        internal static readonly List<AsyncOperation> asyncLoads = new List<AsyncOperation>();
        internal static string pendingLoad;
        internal static bool building;

        /// <summary>Where print lines, errors and script exceptions go.</summary>
        public static Action<string> Log = Console.WriteLine;

        /// <summary>Told the name of each scene that opens.</summary>
        public static event Action<string> Opened;

        public static string Scene { get; private set; }
        public static int Frame { get; private set; }
        public static IEnumerable<GameObject> Objects => objects;

        public static string DataPath
        {
            set { Application.dataPath = value; }
        }

        public static void Register(string scene, Action builder)
        {
            builders[scene] = builder;
        }

        internal static bool Has(string scene)
        {
            if (builders.ContainsKey(scene)) return true;
            Log("Scene '" + scene + "' couldn't be loaded because it has not been added to the build.");
            return false;
        }

        /// <summary>Replaces the scene: builds all its objects, then Awake and OnEnable on the active ones.</summary>
        public static void Open(string scene)
        {
            if (!Has(scene)) return;
            objects = new List<GameObject>();
            destroyed.Clear();
            asyncLoads.Clear();
            pendingLoad = null;
            UI.InputField.focused = null;
            Physics.Clear();
            Scene = scene;
            building = true;
            try
            {
                builders[scene]();
            }
            finally
            {
                building = false;
            }
            Opened?.Invoke(scene);
            foreach (GameObject go in objects.Where(go => go.transform.parent == null).ToList()) go.Enable();
        }

        /// <summary>Takes the object and its children out of the scene, to be copied by Instantiate.</summary>
        public static GameObject Prefab(GameObject go)
        {
            foreach (GameObject part in go.Tree())
            {
                part.inScene = false;
                objects.Remove(part);
            }
            return go;
        }

        /// <summary>One frame: FixedUpdate, trigger and collision messages, Update, then audio time,
        /// destroys and a pending scene load.</summary>
        public static void Step(IEnumerable<KeyCode> held, string typed = null)
        {
            Frame++;
            Input.Begin(held, typed);
            Pass("FixedUpdate");
            Physics.Step();
            Pass("Update");
            foreach (GameObject go in objects.Where(go => go.activeInHierarchy))
                foreach (AudioSource source in go.components.OfType<AudioSource>()) source.Advance(Time.deltaTime);
            foreach (GameObject go in destroyed.SelectMany(go => go.Tree()).ToList())
            {
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            destroyed.Clear();
            string next = pendingLoad ?? asyncLoads.FirstOrDefault(operation => operation.allowSceneActivation)?.scene;
            if (next != null) Open(next);
        }

        private static void Pass(string message)
        {
            foreach (GameObject go in objects.ToList())
                foreach (MonoBehaviour script in go.components.OfType<MonoBehaviour>().ToList())
                    if (go.activeInHierarchy) script.Run(message);
        }
    }
}
