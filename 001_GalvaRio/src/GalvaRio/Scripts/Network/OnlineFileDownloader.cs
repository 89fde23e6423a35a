/*
 * Downloads a URL into a temporary file using UnityWebRequest with DownloadHandlerFile. StartLoad
 * creates and sends the request. The StatusUpdate coroutine polls it each frame and updates
 * progress from 0 to 100. Polling stops on completion, on cancellation, or when progress stalls
 * too long, and an error message is set for each failure case. The request's completion event also
 * forces progress to 100. CancelLoad aborts the request, disposes it and deletes the temporary
 * file. After StatusUpdate disposes the client, CancelLoad returns early.
 */
using System.Collections;
using GalvaRio.IO;
using UnityEngine.Networking;

using UnityEngine;

namespace GalvaRio.Network {
    /// <summary>
    /// **实现从URL地址接收文件的FileDownloaderBase类。
    /// </summary>
    class OnlineFileDownloader : FileDownloader {

        public OnlineFileDownloader(string _url, string _localPath, string _fileName, MonoBehaviour context, bool _addToFileList = false) : base(_url, _localPath, _fileName, context, _addToFileList) { }
        public override void CancelLoad() {
            if(client == null) return;
            // Aborts only an unfinished request; a finished one is just disposed.
            if(!finished) client.Abort();
            DisposeResource();
            finished = true;
            FileManager.DeleteFile(tempFilePath);
        }

        protected override void StartLoad() {
            base.StartLoad();
            // The base start may already mark the load finished, in which case no request is
            // created.
            if(finished) return;
            DownloadHandlerFile tempFile = new DownloadHandlerFile(tempFilePath);
            // Makes an aborted download remove its partial temporary file.
            tempFile.removeFileOnAbort = true;
            client = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, tempFile, null);
            
            // simulate the same event handler. event fires when uwr is done.
            operation = client.SendWebRequest();
            operation.completed += Client_DownloadFinished;
        }

        UnityWebRequest client;
        AsyncOperation operation;
        protected override IEnumerator StatusUpdate() {
            bool isTimeOut = false;
            // The loop ends when the request is done, when the client has been nulled by
            // cancellation, or when the timeout triggers.
            while(client != null && !client.isDone) {
                Client_DownloadProgressChanged(operation.progress);
                
                // The timer measures time without any progress change, not total time. For
                // example, if progress stays at 42 for longer than TIME_OUT_SECOND, polling stops
                // with a timeout.
                if(timeOutCounting > TIME_OUT_SECOND && ENABLE_TIME_OUT) {
                    isTimeOut = true;
                    break;
                }
                yield return null;
            }
            yield return null;
            if(isTimeOut) {
                Debug.LogError("OnlineFileDownloader failed. url=" + url + "\r\nerror= wait time out.");
                errorMessage = "UnityWebRequest issue: download onhold timeout.";
            }
            else if(client == null) {
                Debug.LogError("OnlineFileDownloader failed. url=" + url + "\r\nerror= client is deleted.");
                errorMessage = "UnityWebRequest issue: client is deleted, download is aborted.";
            }
            else if(client.isNetworkError || client.isHttpError) {
                Debug.LogError("OnlineFileDownloader failed. url=" + url + "\r\nerror=" + client.error);
                errorMessage = "UnityWebRequest issue: " + client.error;
                // Resets progress on a network or HTTP error.
                progress = 0;
            }
            else if(progress < 100) {
                Debug.LogWarning("OnlineFileDownloader successful unknown. Client_DownloadFinished not called?");
                progress = 100;
            }
            yield return null;
            // Disposes the request whatever the outcome.
            DisposeResource();
            yield return null;
        }

        int lastProgress;
        float timeOutCounting;
        #region private method
        private void Client_DownloadProgressChanged(float prog) {
            // Truncates the 0–1 fraction to a whole percent, so 0.456 becomes 45.
            progress = (int)(prog * 100);

            // Any change in percent resets the stall timer.
            if(lastProgress == progress) timeOutCounting += Time.deltaTime;
            else { timeOutCounting = 0f; lastProgress = progress; }
            
        }
        private void Client_DownloadFinished(AsyncOperation obj) {
            progress = 100;
        }

        private void DisposeResource() {
            if(client != null) {
                client.Dispose();
                client = null;
            }
        }

        #endregion

    }
}
