/*
 * Downloads a file from a URL into a local folder through a coroutine, writing to a temporary file
 * that is moved to the final path only when the subclass reports progress 100. A static registry
 * keyed by URL lets repeated requests share one downloader. CreateFileDownloader picks one of
 * three sources: an already cached file (a finished stub), a file listed in an imported local
 * mapping (LocalFileDownloader), or the network (OnlineFileDownloader). The constructor calls
 * StartLoad, which picks the temp path and starts ProgressCoroutine; that coroutine drives the
 * subclass's StatusUpdate frame by frame and then calls LoadFinished. RetrieveLocalURLDict must
 * run before CreateFileDownloader for imported files to be used.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections;
using System.Linq.Expressions;

using GalvaRio.IO;

using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GalvaRio.Network {
    public abstract class FileDownloader : ContextLoaderBase {

        public const int TIME_OUT_SECOND = 120;
        public const string TEMPFILE_SUFFIX = "_temp";
        /// <summary>
        /// Set by the constructor. When true, a successful download is registered with CacheManager
        /// under its URL. CreateFileDownloader passes true by default, while the constructor
        /// defaults to false.
        /// </summary>
        protected bool addToFileList = false;
        /// <summary>
        /// 设置此项为true将使所有下载任务在TIME_OUT_SECOND的时间下，还没完成则强制中止下载；否则，下载器将一直尝试下载到完成。
        /// </summary>
        public static bool ENABLE_TIME_OUT = false;

        /// <summary>
        /// url-data下载器索引，下载相同地址将只从下载器取数据。
        /// </summary>
        private static Dictionary<string, FileDownloader> downloaders = new Dictionary<string, FileDownloader>();

        #region url local mapping dict
        /// <summary>
        /// (原url，本地路径)
        /// </summary>
        private static Dictionary<string, string> urlLocalDict = new Dictionary<string, string>();
        /// <summary>
        /// Root folder for imported files. While it is empty, GetLocalURLFilePath returns an empty
        /// string for every URL.
        /// </summary>
        private static string importFolder = string.Empty;
        /// <summary>
        /// When true, imports are consumed: the mapping file is deleted after reading, each entry
        /// is dropped once handed to a LocalFileDownloader, and that downloader deletes its source
        /// file.
        /// </summary>
        private static bool importDeleteSource = true;
        #endregion

        #region 状态与属性
        /// <summary>
        /// Always reports asynchronous; the setter discards any value.
        /// </summary>
        public override bool isAsync {
            get { return true; }
            protected set { }
        }
        /// <summary>
        /// 本地存放的文件路径。运行平台不同有所不同
        /// </summary>
        public string localPath { get; protected set; }
        /// <summary>
        /// 本地存放的文件名，后缀名将跟从原始url。只指定文件名，不带路径。
        /// </summary>
        public string fileName { get; protected set; }
        /// <summary>
        /// 本地存放的，带全路径的文件名
        /// </summary>
        public string fullFilePath { get { return Path.Combine(localPath, fileName); } }
        /// <summary>
        /// 接收时的临时文件名，可用于判断相同文件是否在下载。
        /// </summary>
        public string tempFilePath { get; protected set; }
        /// <summary>
        /// 进度，0-100。
        /// </summary>
        public int progress { get; protected set; }
        #endregion

        #region 事件
        protected FileDownloader(string _url, string _localPath, string _fileName, MonoBehaviour _context, bool _addToFileList = false) : base(_url, _context) {

            // An invalid URL records an error and returns before StartLoad, so no coroutine starts
            // and no temp path is chosen.
            if(!GalvaRioUtility.IsUrlValid(_url)) { SetError("FileDownloaderBase: url not valid."); return; }
            localPath = _localPath;
            fileName = _fileName;
            progress = 0;
            addToFileList = _addToFileList;

            StartLoad();
        }

        protected override void StartLoad() {
            if(started) return;
            // Leftover temp files from an earlier run are removed before a new temp path is
            // picked.
            ClearTempPath();
            // The coroutine is started even when the URL check below fails; LoadFinished then
            // returns at once because finished is already true.
            context.StartCoroutine(ProgressCoroutine());
            if(!GalvaRioUtility.IsUrlValid(url)) {
                errorMessage = "FileDownloaderBase: url not valid.";
                Debug.LogError("FileDownloaderBase: url is null or empty, download can't start.");
                finished = true;
                started = true;
                success = false;
                return;
            }

            // Example: folder cache and file a.png give cache/a.png_temp; if that name still
            // exists, the loop extends it to a.png_temp_temp and so on.
            tempFilePath = Path.Combine(localPath, fileName + TEMPFILE_SUFFIX);
            Directory.CreateDirectory(localPath);
            while(FileManager.ExistFile(tempFilePath)) tempFilePath += TEMPFILE_SUFFIX;

            started = true;
        }
        /// <summary>
        /// Deletes files named fileName, then any text, then the suffix, such as a.png_temp or
        /// a.png_temp_temp. A missing folder means there is nothing to clear.
        /// </summary>
        private void ClearTempPath() {
            var dirInfo = new DirectoryInfo(localPath);
            if(!dirInfo.Exists) return;
            var fileInfos = dirInfo.GetFiles(fileName + "*" + TEMPFILE_SUFFIX);
            if(fileInfos == null || fileInfos.Length <= 0) return;
            foreach(var fileInfo in fileInfos) { fileInfo.Delete(); }
        }
        /// <summary>
        /// Starts a new ProgressCoroutine on the new context, which calls StatusUpdate again from
        /// its beginning rather than resuming it.
        /// </summary>
        protected override void ContextReplaced() {
            context.StartCoroutine(ProgressCoroutine());
        }
        /// <summary>
        /// ** 文件下载器实现此处的下载状态更新，可以设定超时检测等阈值。
        /// </summary>
        /// <returns></returns>
        protected abstract IEnumerator StatusUpdate();
        /// <summary>
        /// Drives StatusUpdate by hand: each MoveNext advances it once per frame, and the values it
        /// yields are never read, since null is yielded instead. When the enumerator ends,
        /// LoadFinished decides success.
        /// </summary>
        protected IEnumerator ProgressCoroutine() {
            yield return null;
            var statusUpdateCoroutine = StatusUpdate();
            yield return null;
            while(statusUpdateCoroutine.MoveNext()) { yield return null; }
            yield return null;
            LoadFinished();
        }
        /// <summary>
        /// Success needs both an existing temp file and progress of 100. On success any old file at
        /// fullFilePath is deleted, the temp file is moved there, and it is registered in the cache
        /// list if addToFileList is set; on failure the temp file is deleted. The finished guard
        /// makes repeated calls do nothing.
        /// </summary>
        protected override void LoadFinished() {
            if(finished) return;
            
            bool _success = true;
            if(!FileManager.ExistFile(tempFilePath)) {
                Debug.LogWarning("FileDownloaderBase: download async failed, downloaded file not exist. \r\nurl=" + url);
                _success = false;
            } else if(progress < 100) {
                FileManager.DeleteFile(tempFilePath);
                Debug.LogWarning("FileDownloaderBase: download async failed. file has not finished downloading. \r\nurl=" + url);
                _success = false;
            }

            success = _success;
            if(success) {
                Debug.Log("FileDownloaderBase: download async finished successfully. \r\nurl=" + url);
                FileManager.DeleteFile(fullFilePath);
                FileManager.MoveFile(tempFilePath, fullFilePath);
                if(addToFileList) CacheManager.AddItem(url, fullFilePath);
            }
            else { FileManager.DeleteFile(tempFilePath); }
            finished = true;
        }
        #endregion

        #region 导入本地文件
        /// <summary>
        /// **从指定目录读取下载，对应目标url的文件，如果原始文件存在，将转而从本地读取，不会联网下载。
        /// <para>前提必须mapping.json存在，否则会失败。</para>
        /// <para>此mapping.json可从上一版本的下载缓存目录中生成。操作步骤：</para>
        /// <para>1）运行一次新版本了解缓存文件的位置，；</para>
        /// <para>2）运行旧版本下一次，；</para>
        /// <para>3）运行新版本的FileDownloader.GenerateLibraryFilesListJson()生成mapping.json（Unity中运行，有个调试用的按钮）；</para>
        /// </summary>
        /// <param name="_importFolder"></param>
        public static void RetrieveLocalURLDict(string _importFolder, string dictFileName, bool _deleteSource = true) {
            // Stored even when the mapping file is missing, so the folder changes while
            // urlLocalDict keeps its previous entries.
            importFolder = _importFolder;
            importDeleteSource = _deleteSource;

            string dictFilePath = GalvaRioUtility.PathCombiner(_importFolder, dictFileName);
            if(FileManager.ExistFile(dictFilePath, true)) {
                Debug.Log("FileDownloadManager: local import url mapping found, will be imported.");
                // The mapping is a JSON object from original URL to a path relative to the import
                // folder.
                urlLocalDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(FileManager.LoadFileText(dictFilePath));
                if(_deleteSource) FileManager.DeleteFile(dictFilePath);

                Dictionary<string, float> urlSizeDicts = new Dictionary<string, float>();
                // Iterates a copy of the keys because entries are removed inside the loop;
                // removing while enumerating Keys directly would throw.
                foreach(var url in urlLocalDict.Keys.ToList()) {
                    // Entries whose imported file is absent are dropped. The rest have their size
                    // converted to megabytes and passed to UrlSizeManager.
                    if(!FileManager.ExistFile(GetLocalURLFilePath(url))) { urlLocalDict.Remove(url); continue; }
                    urlSizeDicts.Add(url, UrlSizeManager.FileSizeLongToFloatMB(new FileInfo(GetLocalURLFilePath(url)).Length));
                }
                UrlSizeManager.LoadLocalUrlSize(urlSizeDicts);
            } else {
                Debug.Log("FileDownloadManager: local import path not found. path=" + dictFilePath);
            }
        }
        /// <summary>
        /// 根据url获取本地图片路径，如果原始url在导入列表之中则返回导入的相对路径，否则返回空字符串。<para>此路径不容空，会导致File I/O优先在根目录搜索。</para>
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string GetLocalURLFilePath(string url, bool withPrefix = false) {
            // Returns empty when the URL is null or empty, when it is not mapped, or when no
            // import folder was set.
            if(string.IsNullOrEmpty(url) || !urlLocalDict.ContainsKey(url) || string.IsNullOrEmpty(importFolder)) return string.Empty;
            var newPath = GalvaRioUtility.PathCombiner(importFolder, urlLocalDict[url]);
            // withPrefix prepends the platform file protocol so the path can be loaded as a URL.
            if(withPrefix)
                newPath = PlatformSpec.fileProtocol + newPath;
            return newPath;
        }
        #endregion

        #region 显示缓存
        /// <summary>
        /// 判断给定url是否已经缓存文件
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool AreFilesDownloaded(IEnumerable<string> urls) {
            // An empty sequence counts as all downloaded, and null entries are skipped.
            if(urls.Count() <= 0) return true;
            foreach(var url in urls) {
                if(url == null) continue;
                var path = CacheManager.GetCachedFilePath(url);
                if(!FileManager.ExistFile(path)) return false;
                // A cached file of zero bytes is treated as broken: its cache entry is removed and
                // false is returned, so the next request downloads it again.
                if(FileManager.GetFileSize(path) == 0) {
                    CacheManager.RemoveItems(url);
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// 判断给定url（多个）是否已经缓存文件
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool AreFilesDownloaded(params string[] urls) {
            return AreFilesDownloaded(new List<string>(urls));
        }
        #endregion

        #region 文件下载器静态成员
        /// <summary>
        /// 创建一个文件下载器
        /// <para>**如果找到连接相同的现有下载器，则返回这个下载器的引用。</para>
        /// <para>如果forceRedownload为true，本地有旧文件则删除此文件后再下载。</para>
        /// <para>如果交付请求的context和下载器绑定的不一样，context会被替换并重启下载携程。</para>
        /// <para>同一个本地文件路径的下载请求，总是会成功下载；</para>
        /// <para>如果addToFileList为true，完成后的本地文件存在系统的URL缓存文件列表之下。</para>
        /// </summary>
        /// <param name="url"></param>
        /// <param name="localPath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static FileDownloader CreateFileDownloader(string url, string localPath, string fileName, MonoBehaviour context, bool forceRedownload = false, bool addToFileList = true) {

            // An unfinished downloader for the same URL is reused unless forceRedownload is set; a
            // finished or forced one is cancelled and replaced.
            if(downloaders.ContainsKey(url)) {
                if(!forceRedownload && !downloaders[url].finished) {
                    downloaders[url].ReplaceContext(context);
                    return downloaders[url];
                }
                downloaders[url].CancelLoad();
                downloaders.Remove(url);
            }

            FileDownloader result;
            // Source order: an existing non-empty cached file gives an already finished stub,
            // located under NetworkConstant.PATH_CACHE rather than localPath. Otherwise a mapped
            // imported file is copied, and otherwise the file is fetched online.
            if(AreFilesDownloaded(url) && !forceRedownload) {
                result = new FileDownloaderFinishStub(url, NetworkConstant.PATH_CACHE, fileName, context);
            }
            else if(urlLocalDict.ContainsKey(url)) {
                result = new LocalFileDownloader(context, FileDownloader.GetLocalURLFilePath(url), localPath, url, fileName, importDeleteSource, addToFileList);
                // The mapping entry is dropped when sources are deleted, because the imported file
                // will no longer exist for a later request.
                if(importDeleteSource) urlLocalDict.Remove(url);
            }
            else {
                result = new OnlineFileDownloader(url, localPath, fileName, context, addToFileList);
            }
            // Registered under the URL so that CancelDownload and later requests find it.
            downloaders[url] = result;
            return result;
        }
        /// <summary>
        /// 中断某个url的下载
        /// </summary>
        /// <param name="url"></param>
        public static void CancelDownload(string url) {
            // Unfinished downloads are cancelled. The entry is removed either way, so the next
            // request builds a new downloader.
            if(string.IsNullOrEmpty(url)) return;
            if(downloaders.ContainsKey(url)) {
                if(!downloaders[url].finished) {
                    Debug.Log("Download cancelled, url=" + url);
                    downloaders[url].CancelLoad();
                }
                downloaders.Remove(url);
            }
        }
        /// <summary>
        /// 中断（所有未下载完成的）下载。
        /// </summary>
        public static void StopAllDownload() {
            Debug.Log("StopAllDownload all download should be stopped.");
            // Entries stay in the registry; only downloaders not yet finished are cancelled.
            foreach(var downloader in downloaders.Values) {
                if(downloader != null && !downloader.finished) downloader.CancelLoad();
            }
        }
        #endregion

        #region 清理本地文件
        /// <summary>
        /// 定向清除下载时的临时文件。根据传递文件路径参数确定。
        /// </summary>
        /// <param name="paths"></param>
        public static void ClearDownloadCache(params string[] paths) {
            if(paths == null || paths.Length <= 0) return;
            foreach(var path in paths) {
                if(path == null || !Directory.Exists(path)) continue;
                // Only files directly inside each folder are checked, and any name ending in the
                // suffix is deleted, whichever download it belongs to.
                string[] tempFiles = Directory.GetFiles(path);
                foreach(var tempFile in tempFiles) {
                    if(tempFile.EndsWith(TEMPFILE_SUFFIX)) FileManager.DeleteFile(tempFile);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// 读取文件存在的下载stub
    /// </summary>
    public class FileDownloaderFinishStub : FileDownloader {
        /// <summary>
        /// The state flags mark the stub complete at once. Because StartLoad and LoadFinished are
        /// overridden as no-ops, the base constructor starts no coroutine and touches no file.
        /// </summary>
        public FileDownloaderFinishStub(string _url, string _localPath, string _fileName, MonoBehaviour _context) : base(_url, _localPath, _fileName, _context) {
            started = true;
            success = true;
            finished = true;
            progress = 100;
        }
        public override void CancelLoad() {}
        protected override IEnumerator StatusUpdate() { yield return null; }
        protected override void StartLoad() { }
        protected override void LoadFinished() { }
    }
}
