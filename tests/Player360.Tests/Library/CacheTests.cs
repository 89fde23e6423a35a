/*
 * Checks loading by URL through CacheManager and the DataLoader classes against a local
 * TestServer. TestEngine.Start readies the engine, and TestEngine.RunUntil runs frames until a
 * callback condition holds. The first test uses one context for three rounds of requests, so the
 * memory round and the disk round depend on the server round having filled both caches. The other
 * tests check that a mipmapped texture load destroys the request's own texture, that a non-image
 * body gives no sprite, and how a missing asset bundle is reported by the loader and by the
 * container.
 */
using System;
using System.Reflection;
using GalvaRio.IO;
using GalvaRio.Network;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;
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

            // One error variable serves both requests, so a failure of either one stops the wait
            // below, and Assert.Null then tells a failure apart from success.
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
            // There is no error callback and no RunUntil here, so the asserts right after require
            // a memory hit to call back within the call itself.
            CacheManager.RetrieveUnityObjAsync<string>(jsonUrl, context, r => memoryJson = r);
            CacheManager.RetrieveUnityObjAsync<Texture2D>(pngUrl, context, r => memoryPng = r);
            // Assert.Same proves that the memory cache hands back the very instances from the
            // first round, not reloaded copies.
            Assert.Same(json, memoryJson);
            Assert.Same(png, memoryPng);

            // With the server stopped and the memory cache cleared, the cached files on disk are
            // the only place the data can come from.
            server.Stop();
            CacheManager.ClearAllMemoryCache(true);
            string diskJson = null;
            Texture2D diskPng = null;
            CacheManager.RetrieveUnityObjAsync<string>(jsonUrl, context, r => diskJson = r, e => error = e);
            CacheManager.RetrieveUnityObjAsync<Texture2D>(pngUrl, context, r => diskPng = r, e => error = e);
            Assert.True(TestEngine.RunUntil(() => (diskJson != null && diskPng != null) || error != null));
            Assert.Null(error);
            Assert.Equal(json, diskJson);
            // A new texture instance built from the disk file, still 16x9, shows the image was
            // stored and decoded again rather than kept in memory.
            Assert.NotSame(png, diskPng);
            Assert.Equal((16, 9), (diskPng.width, diskPng.height));
        }

        // J2: a texture loaded with mipmaps (the default) is a copy; the request's own texture is destroyed.
        [Fact]
        public void MipmapTextureLoadDestroysTheRequestTexture()
        {
            TestEngine.Start();
            using TestServer server = new TestServer();
            string url = server.Add("media/thumb.png", TestEngine.Png(16, 9));
            // Reflection reads the private "uwr" field, because the request's own texture can only
            // be reached through the web request held there.
            FieldInfo request = typeof(DataLoader_SpecialUnityWebRequest<Texture2D>).GetField("uwr", BindingFlags.Instance | BindingFlags.NonPublic);
            DataLoader loader = null;
            Texture2D loaded = null, requested = null;
            // The callback runs during later frames, by which time loader has been assigned, so
            // reading the field through it works.
            loader = DataLoader.Create<Texture2D>(url, t =>
            {
                loaded = t;
                // The request texture is taken inside the callback, while it still exists, so the
                // check below can see that it was destroyed afterwards.
                requested = DownloadHandlerTexture.GetContent((UnityWebRequest)request.GetValue(loader));
            }, null);
            Assert.True(TestEngine.RunUntil(() => loaded != null));
            // Unity destroys objects at the end of a frame, so one more frame of 1/30 s lets the
            // destruction take effect before the check.
            Host.Frame(1f / 30f);
            Assert.Equal((16, 9), (loaded.width, loaded.height));
            // Unity's overloaded == reports a destroyed object as null, which Assert.Null would
            // not, because it checks only for a real null reference.
            Assert.True(requested == null);
        }

        // A body that is no image, asked for as a Sprite through the general loader, gives no sprite.
        [Fact]
        public void GeneralLoaderGivesNoSpriteForANonImage()
        {
            TestEngine.Start();
            using TestServer server = new TestServer();
            string url = server.Add("media/notes.txt", "not an image");
            Sprite sprite = null;
            bool done = false;
            // Both callbacks set done, so either outcome ends the wait, and only the sprite value
            // decides the test.
            new DataLoaderGeneral<Sprite>(url, r => { sprite = r; done = true; }, e => done = true, null);
            Assert.True(TestEngine.RunUntil(() => done));
            Assert.True(sprite == null);
        }

        // A bundle that isn't there: the loader ends in error and calls back; the container tries the file again and unloads the name.
        [Fact]
        public void MissingAssetBundleEndsTheLoadInError()
        {
            TestEngine.Start();
            // The random GUID in the name ensures that no file with this name exists.
            string name = "missing-" + Guid.NewGuid().ToString("N") + ".bundle";
            bool calledBack = false;
            AssetBundleLoader<TextAsset> loader = new AssetBundleLoader<TextAsset>(name, "intro", r => calledBack = true);
            // Both checks run right after the constructor, so the error and the callback must both
            // arrive while the loader is being created.
            Assert.True(loader.HasError());
            Assert.True(calledBack);

            int tries = 0;
            // The handler is added only after the loader has failed, so it counts just the
            // archive-open failures that GetBundle causes. One such message means the container
            // tried the file exactly once more.
            Application.logMessageReceived += (message, stack, type) => tries += message.StartsWith("Unable to open archive file") ? 1 : 0;
            Assert.True(AssetBundleContainer.GetBundle(name) == null);
            Assert.Equal(1, tries);
            // The name is unloaded so that no container entry for it is left behind for later
            // tests.
            AssetBundleContainer.UnloadBundle(name);
        }
    }
}
