// Stand-in for Unity's Resources, TextAsset and AssetBundle: Resources serves the assets the host registers by path
// (Host.RegisterResource); no asset bundle is ever built for the desktop, so AssetBundle.LoadFromFile finds none.
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            if (!Engine.s_Resources.TryGetValue(path, out Object asset)) return null;
            if (asset is T t) return t;
            return asset is GameObject go && typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent<T>() : null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            var request = new ResourceRequest { m_Asset = Load<T>(path) };
            Engine.RunOnMainThread(request.Finish);
            return request;
        }
    }

    public class TextAsset : Object
    {
        readonly string m_Text;
        public TextAsset(string text) { m_Text = text; }
        public string text => m_Text;
    }

    public class AssetBundle : Object
    {
        AssetBundle() { }

        public static AssetBundle LoadFromFile(string path)
        {
            // Existing files fail too, with Unity's unreadable-archive message; Unity would load a
            // valid bundle.
            Debug.LogError((File.Exists(path) ? "Unable to read header from archive file: " : "Unable to open archive file: ") + path);
            return null;
        }

        public T LoadAsset<T>(string name) where T : Object => null;

        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
        {
            var request = new AssetBundleRequest();
            request.Finish();
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects) => Object.Destroy(this);
    }
}
