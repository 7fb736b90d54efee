// Stand-in for Unity's engine (UnityEngine.SceneManagement): scenes are builders registered by the
// host (EngineHost.RegisterScene). LoadSceneAsync runs the builder at the start of the next frame and
// keeps the scenes already loaded; UnloadScene destroys that scene's root objects.
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName)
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
