// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes are builders registered by the
// host (EngineHost.RegisterScene). LoadSceneAsync runs the builder at the start of the next frame and
// keeps the scenes already loaded (the app loads additively only); UnloadScene destroys that scene's root objects.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!Engine.sceneBuilders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been registered.");
                return null;
            }
            var op = new AsyncOperation();
            Engine.pendingSceneLoads.Add(new System.Collections.Generic.KeyValuePair<string, AsyncOperation>(sceneName, op));
            return op;
        }

        public static bool UnloadScene(string sceneName)
        {
            return Engine.UnloadScene(sceneName);
        }
    }
}
