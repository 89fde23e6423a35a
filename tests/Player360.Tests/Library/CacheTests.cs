using GalvaRio.Network;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Player360Tests.Library
{
    public class CacheTests
    {
        // J2: a JSON and a PNG by URL through CacheManager: from the server, then the memory cache, then the disk cache.
        [Fact]
        public void LoadsFromServerThenMemoryThenDisk()
        {
            TestContext context = TestEngine.Start();
            using TestServer server = new TestServer();
            string jsonUrl = server.Add("media/scene.json", "{\"name\":\"Lobby\",\"hotspots\":3}");
            string pngUrl = server.Add("media/thumb.png", TestEngine.Png(16, 9));

            string json = null, error = null;
            Texture2D png = null;
            CacheManager.RetrieveUnityObjAsync<string>(jsonUrl, context, r => json = r, e => error = e);
            CacheManager.RetrieveUnityObjAsync<Texture2D>(pngUrl, context, r => png = r, e => error = e);
            Assert.True(TestEngine.RunUntil(() => (json != null && png != null) || error != null));
            Assert.Null(error);
            Assert.Equal("Lobby", (string)JObject.Parse(json)["name"]);
            Assert.Equal((16, 9), (png.width, png.height));

            string memoryJson = null;
            Texture2D memoryPng = null;
            CacheManager.RetrieveUnityObjAsync<string>(jsonUrl, context, r => memoryJson = r);
            CacheManager.RetrieveUnityObjAsync<Texture2D>(pngUrl, context, r => memoryPng = r);
            Assert.Same(json, memoryJson);
            Assert.Same(png, memoryPng);

            server.Stop();
            CacheManager.ClearAllMemoryCache(true);
            string diskJson = null;
            Texture2D diskPng = null;
            CacheManager.RetrieveUnityObjAsync<string>(jsonUrl, context, r => diskJson = r, e => error = e);
            CacheManager.RetrieveUnityObjAsync<Texture2D>(pngUrl, context, r => diskPng = r, e => error = e);
            Assert.True(TestEngine.RunUntil(() => (diskJson != null && diskPng != null) || error != null));
            Assert.Null(error);
            Assert.Equal(json, diskJson);
            Assert.NotSame(png, diskPng);
            Assert.Equal((16, 9), (diskPng.width, diskPng.height));
        }
    }
}
