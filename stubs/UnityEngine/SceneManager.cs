// Stands in for the Unity engine: scenes load by name from the builders the host registered.
namespace UnityEngine
{
    public class AsyncOperation
    {
        internal readonly string scene;

        internal AsyncOperation(string scene)
        {
            this.scene = scene;
        }

        /// <summary>The scene opens at the end of the first frame in which this is true.</summary>
        public bool allowSceneActivation = true;
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single
    }

    public static class SceneManager
    {
        /// <summary>The scene replaces the current one at the end of the frame.</summary>
        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (Engine.Has(sceneName)) Engine.pendingLoad = sceneName;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Engine.Has(sceneName)) return null;
            AsyncOperation operation = new AsyncOperation(sceneName);
            Engine.asyncLoads.Add(operation);
            return operation;
        }
    }
}
