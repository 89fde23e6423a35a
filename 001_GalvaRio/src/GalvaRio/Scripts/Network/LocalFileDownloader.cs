/*
 * Copies a local file into the downloader's target folder one chunk per frame, so an imported file
 * goes through the same temp-file and finish path as an online download. The base url holds the
 * local source path. The web URL is kept separately so the copied file can be registered in the
 * cache list under it.
 */
using System;
using System.Collections;
using System.IO;

using UnityEngine;
using GalvaRio.IO;

namespace GalvaRio.Network {
    /// <summary>
    /// **从本地路径读取文件。
    /// </summary>
    public class LocalFileDownloader : FileDownloader {
        /// <summary>
        /// One mebibyte, the most bytes copied per frame.
        /// </summary>
        private const int FILECOPY_CACHE_SIZE = 1048576;
        private byte[] fileCopyCache = new byte[FILECOPY_CACHE_SIZE];
        private bool deleteSource = false;
        private long totalLength;
        private long completeLength;
        private FileStream destStream;
        private FileStream sourceStream;
        private string webURL;
        private bool addWebUrlToFileList;

        public LocalFileDownloader(MonoBehaviour context, string _localSourceFilePath, string _localTargetFolderPath, string _webURL, string _fileName, bool _deleteSourceFile, bool _addToFileList = false) : base(_localSourceFilePath, _localTargetFolderPath, _fileName, context) {
            deleteSource = _deleteSourceFile;
            if(GalvaRioUtility.IsUrlValid(_webURL)) webURL = _webURL.Trim(); else webURL = string.Empty;
            addWebUrlToFileList = _addToFileList;
        }

        /// <summary>
        /// Reads the source length for progress, unless the base has already marked the load
        /// finished because its URL check failed.
        /// </summary>
        protected override void StartLoad() {
            base.StartLoad();
            if(finished) return;
            totalLength = new FileInfo(url).Length;
            completeLength = 0;
        }
        public override void CancelLoad() {
            if(destStream != null) destStream.Dispose();
            if(sourceStream != null) sourceStream.Dispose();
            FileManager.DeleteFile(tempFilePath);
        }
        /// <summary>
        /// Waits a frame, removes any old temp file, creates its folder and opens both streams
        /// before copying.
        /// </summary>
        protected override IEnumerator StatusUpdate() {

            yield return null;

            bool canContinue = true;
            FileManager.DeleteFile(tempFilePath);
            yield return null;
            
            var fi = new FileInfo(tempFilePath);
            fi.Directory.Create();
            yield return null;

            destStream = File.Create(tempFilePath);
            sourceStream = File.OpenRead(url);

            try {
                while(canContinue) {
                    canContinue = CopyNext(sourceStream, destStream);
                    // Example: for a 3 MiB source, after the first chunk progress is one third of
                    // 100, cast to 33.
                    progress = (int)(1f * completeLength / totalLength * 100f);
                    yield return null;
                }
                progress = 100;

                destStream.Flush();
            } finally {
                destStream.Dispose();
                sourceStream.Dispose();
            }
            // The source is deleted only after the copy ends and both streams are closed.
            if(deleteSource) FileManager.DeleteFile(url);

            yield return null;
        }

        /// <summary>
        /// 返回值：是否继续下一次copy会话。
        /// </summary>
        /// <returns></returns>
        private bool CopyNext(FileStream sourceStream, FileStream destStream) {
            var count = sourceStream.Read(fileCopyCache, 0, fileCopyCache.Length);
            // A read of zero bytes marks the end of the source. A shorter read still writes only
            // the bytes actually read.
            if(count == 0) return false;

            destStream.Write(fileCopyCache, 0, count);
            fileCopyCache.Initialize();
            completeLength += count;
            return true;
        }

        /// <summary>
        /// Runs the base move first so success is known. The base skips the cache list because its
        /// flag is left false here, so the entry keyed by the web URL is added in this override.
        /// </summary>
        protected override void LoadFinished() {
            base.LoadFinished();
            if(addWebUrlToFileList) {
                if(success) {
                    CacheManager.AddItem(webURL, fullFilePath);
                }
            }
        }
    }
}
