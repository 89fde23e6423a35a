/*
 * Tests downloading into the on-disk cache through CacheManager.CacheUrl and FileDownloader,
 * including progress polling, reuse of a cached file and the error paths of RetrieveUnityObjAsync.
 * It also covers cancelling a BaseJsonCommunication and the import mapping that
 * FileDownloader.RetrieveLocalURLDict reads. Each test starts a fresh engine, and where the
 * network is needed it starts a TestServer that is disposed when the test ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GalvaRio.Network;
using Newtonsoft.Json;
using Xunit;

namespace Player360Tests.Library
{
    public class DownloadTests
    {
        // J4: a media file downloaded into the cache as the app does (CacheManager.CacheUrl), its progress polled each frame.
        [Fact]
        public void DownloadReportsProgressAndFillsCache()
        {
            TestContext context = TestEngine.Start();
            using TestServer server = new TestServer();
            byte[] clip = new byte[200000];
            // The fixed seed gives the same 200000 bytes on every run, and the cached file is
            // compared with them byte for byte.
            new Random(1).NextBytes(clip);
            string url = server.Add("media/clip.mp4", clip);

            FileDownloader downloader = CacheManager.CacheUrl(url, context);
            List<int> progress = new List<int>();
            Assert.True(TestEngine.RunUntil(() =>
            {
                // Progress is sampled on every RunUntil check, the last one included, so the list
                // records what a per-frame poll would see.
                progress.Add(downloader.progress);
                return downloader.finished;
            }));
            Assert.True(downloader.success);
            Assert.Equal(100, downloader.progress);
            // The list equals its sorted copy only if progress never went down between frames.
            Assert.Equal(progress.OrderBy(p => p), progress);
            Assert.Equal(clip, File.ReadAllBytes(CacheManager.GetCachedFilePath(url)));

            // The server is stopped first, so the second CacheUrl can only succeed from the file
            // already in the cache. It reports finished and success at once, without any frames
            // being run.
            server.Stop();
            FileDownloader again = CacheManager.CacheUrl(url, context);
            Assert.True(again.finished && again.success);
        }

        // J2/J4 error paths: a missing file (404) and an invalid URL each end in the error callback, with nothing cached.
        [Theory]
        [InlineData("{server}/media/missing.mp4")]
        [InlineData("media/clip.mp4")]
        public void FailedLoadCallsErrorCallbackAndCachesNothing(string url)
        {
            TestContext context = TestEngine.Start();
            using TestServer server = new TestServer();
            // The first case becomes a server URL that was never added, which gives a 404. The
            // second case has no scheme or host, which makes it an invalid URL.
            url = url.Replace("{server}", server.host);

            string data = null, error = null;
            CacheManager.RetrieveUnityObjAsync<string>(url, context, r => data = r, e => error = e);
            Assert.True(TestEngine.RunUntil(() => data != null || error != null));
            Assert.Null(data);
            Assert.False(CacheManager.IsFileCached(url));
            // The cache folder must either not exist or hold no files, so a failed load leaves no
            // partial file behind.
            Assert.True(!Directory.Exists(NetworkConstant.PATH_CACHE) || Directory.GetFiles(NetworkConstant.PATH_CACHE).Length == 0);
        }

        // A request cancelled while it is out ends there: neither callback follows.
        [Fact]
        public void CancelledRequestCallsNoCallback()
        {
            TestEngine.Start();
            using TestServer server = new TestServer();
            string url = server.Add("api/v3/media", "{\"success\":true}");
            string result = null, error = null;
            BaseJsonCommunication<string> request = new BaseJsonCommunication<string>(url, "GET", string.Empty, r => result = r, e => error = e);
            // The request is cancelled before any frame runs, so it is cancelled while still
            // outstanding.
            request.CancelCommunication();
            // Five frames of 1/30 s give a late callback time to show up. The request counts as
            // finished, yet both results stay null.
            for (int i = 0; i < 5; i++)
            {
                UnityEngine.Host.Frame(1f / 30f);
            }
            Assert.True(request.finished);
            Assert.Null(result);
            Assert.Null(error);
        }

        // J5: files downloaded beforehand and listed in the import mapping are copied into the cache instead of downloaded.
        [Fact]
        public void ImportedFileIsCopiedInsteadOfDownloaded()
        {
            TestContext context = TestEngine.Start();
            string import = TestEngine.NewFolder("import");
            string source = Path.Combine(import, "media", "intro.mp4");
            // A free port has no server listening on it, so this URL can only be satisfied from
            // the import folder.
            string url = "http://127.0.0.1:" + TestEngine.FreePort() + "/media/intro.mp4";
            byte[] clip = Encoding.UTF8.GetBytes("pre-downloaded clip");
            Directory.CreateDirectory(Path.GetDirectoryName(source));
            File.WriteAllBytes(source, clip);
            // The mapping file in the import folder maps the URL to a path relative to that
            // folder.
            File.WriteAllText(Path.Combine(import, NetworkConstant.NAME_FILE_LOCAL_URL_DICT_JSON),
                JsonConvert.SerializeObject(new Dictionary<string, string> { { url, "media/intro.mp4" } }));

            FileDownloader.RetrieveLocalURLDict(import, NetworkConstant.NAME_FILE_LOCAL_URL_DICT_JSON);
            // A positive size shows that reading the mapping recorded a size for the URL from the
            // imported file.
            Assert.True(UrlSizeManager.GetSize(url) > 0);

            FileDownloader downloader = CacheManager.CacheUrl(url, context);
            Assert.True(TestEngine.RunUntil(() => downloader.finished));
            Assert.True(downloader.success);
            Assert.Equal(clip, File.ReadAllBytes(CacheManager.GetCachedFilePath(url)));
            // The import file no longer exists afterwards, so it was moved into the cache rather
            // than copied alongside the original.
            Assert.False(File.Exists(source));
        }

        // J5: a file the import mapping lists but the import folder lacks is downloaded instead.
        [Fact]
        public void FileMissingFromImportIsDownloaded()
        {
            TestContext context = TestEngine.Start();
            using TestServer server = new TestServer();
            string import = TestEngine.NewFolder("import");
            byte[] clip = Encoding.UTF8.GetBytes("online clip");
            string url = server.Add("media/outro.mp4", clip);
            // The mapping lists the URL, but no file is written at media/outro.mp4 in the import
            // folder, so the downloader has to fall back to the server.
            File.WriteAllText(Path.Combine(import, NetworkConstant.NAME_FILE_LOCAL_URL_DICT_JSON),
                JsonConvert.SerializeObject(new Dictionary<string, string> { { url, "media/outro.mp4" } }));

            FileDownloader.RetrieveLocalURLDict(import, NetworkConstant.NAME_FILE_LOCAL_URL_DICT_JSON);
            FileDownloader downloader = CacheManager.CacheUrl(url, context);
            Assert.True(TestEngine.RunUntil(() => downloader.finished));
            Assert.True(downloader.success);
            Assert.Equal(clip, File.ReadAllBytes(CacheManager.GetCachedFilePath(url)));
        }
    }
}
