// Stand-in for Unity's UnityEngine.SceneManagement: scenes are builders the host registers (Host.RegisterScene);
// a load takes effect at the start of the next frame, destroys what is not DontDestroyOnLoad and runs the builder.
using System;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0 }

    public struct Scene
    {
        internal int m_Handle;
        public string name => Engine.s_SceneNames.TryGetValue(m_Handle, out string n) ? n : null;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        public static Scene GetActiveScene() => new Scene { m_Handle = Engine.ActiveScene };

        public static void LoadScene(string sceneName) => Engine.RequestLoad(sceneName, false);

        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestLoad(sceneName, true);

        internal static void RaiseLoaded(Scene previous, Scene scene)
        {
            activeSceneChanged?.Invoke(previous, scene);
            sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
        }

        internal static void Reset()
        {
            sceneLoaded = null;
            activeSceneChanged = null;
        }
    }
}
