// Stand-in for Unity's UnityWebRequest, UnityWebRequestAsyncOperation, UnityWebRequestTexture and
// UnityWebRequestMultimedia: real HTTP(S) through HttpClient, and real file reads for file:// URLs and plain paths, run
// on a worker task; the body reaches the download handler and the request completes on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest counts the request in Engine.s_RequestsInFlight and starts Run on a worker
    /// task. Run and Pump post each chunk and the final Complete to the main thread, passing along
    /// the Engine generation that was current at send time. Complete decrements the count only if
    /// that generation is still current, and it ignores any call after the first.
    /// </summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        public override float progress => webRequest.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private CancellationTokenSource cancel;
        private UnityWebRequestAsyncOperation operation;
        private Dictionary<string, string> responseHeaders;
        private long expectedBytes = -1;
        private int generation;

        public string url { get; set; }
        public string method { get; set; }
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isDone { get; private set; }
        public ulong downloadedBytes { get; private set; }
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        public float downloadProgress => isDone ? 1f : expectedBytes > 0 ? (float)downloadedBytes / expectedBytes : 0f;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);

        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // Calling this a second time starts a new send here, whereas Unity throws an
            // InvalidOperationException for a request already sent.
            operation = new UnityWebRequestAsyncOperation { webRequest = this };
            result = Result.InProgress;
            cancel = new CancellationTokenSource();
            if (timeout > 0)
            {
                cancel.CancelAfter(timeout * 1000);
            }
            CancellationToken token = cancel.Token;
            generation = Engine.s_Generation;
            Engine.s_RequestsInFlight++;
            Task.Run(() => Run(token));
            return operation;
        }

        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public void Abort()
        {
            if (operation == null || isDone)
            {
                return;
            }
            cancel.Cancel();
            if (downloadHandler != null)
            {
                downloadHandler.OnAbort();
            }
            Complete(0, Result.ConnectionError, "Request aborted", null, false);
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null)
            {
                downloadHandler.Dispose();
            }
            if (disposeUploadHandlerOnDispose && uploadHandler != null)
            {
                uploadHandler.Dispose();
            }
        }

        private async Task Run(CancellationToken token)
        {
            long code = 0;
            Result outcome = Result.Success;
            string failure = null;
            Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (MediaFile.IsHttp(url))
                {
                    using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), url))
                    {
                        if (uploadHandler != null && uploadHandler.data != null)
                        {
                            request.Content = new ByteArrayContent(uploadHandler.data);
                            if (!string.IsNullOrEmpty(uploadHandler.contentType))
                            {
                                request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(uploadHandler.contentType);
                            }
                        }
                        using (HttpResponseMessage response = await MediaFile.http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                        {
                            code = (long)response.StatusCode;
                            foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers.Concat(response.Content.Headers))
                            {
                                headers[h.Key] = string.Join(", ", h.Value);
                            }
                            if (code >= 400)
                            {
                                outcome = Result.ProtocolError;
                                failure = "HTTP/1.1 " + code + " " + response.ReasonPhrase;
                            }
                            expectedBytes = response.Content.Headers.ContentLength ?? -1;
                            using (Stream body = await response.Content.ReadAsStreamAsync(token))
                            {
                                await Pump(body, token);
                            }
                        }
                    }
                }
                else
                {
                    string path = MediaFile.LocalPath(url);
                    using (FileStream body = File.OpenRead(path))
                    {
                        code = 200;
                        expectedBytes = body.Length;
                        headers["Content-Length"] = body.Length.ToString();
                        if (method != kHttpVerbHEAD)
                        {
                            await Pump(body, token);
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                outcome = Result.ConnectionError;
                failure = "Request timeout";
            }
            catch (Exception)
            {
                outcome = Result.ConnectionError;
                failure = "Cannot connect to destination host";
            }
            Engine.RunOnMainThread(() => Complete(code, outcome, failure, headers, true), generation);
        }

        private async Task Pump(Stream body, CancellationToken token)
        {
            byte[] buffer = new byte[65536];
            int read;
            while ((read = await body.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
            {
                byte[] chunk = new byte[read];
                Array.Copy(buffer, chunk, read);
                Engine.RunOnMainThread(() => Deliver(chunk), generation);
            }
        }

        private void Deliver(byte[] chunk)
        {
            if (isDone)
            {
                return;
            }
            downloadedBytes += (ulong)chunk.Length;
            if (downloadHandler != null)
            {
                downloadHandler.Receive(chunk, chunk.Length);
            }
        }

        // Like Unity, an aborted request is done at once and its completed event comes at the next frame.
        private void Complete(long code, Result outcome, string failure, Dictionary<string, string> headers, bool finishNow)
        {
            if (isDone)
            {
                return;
            }
            if (generation == Engine.s_Generation)
            {
                Engine.s_RequestsInFlight--;
            }
            responseCode = code;
            result = outcome;
            error = failure;
            responseHeaders = headers;
            if (downloadHandler != null && outcome != Result.ConnectionError)
            {
                downloadHandler.Complete();
            }
            isDone = true;
            if (finishNow)
            {
                operation.Finish();
            }
            else
            {
                Host.RunOnMainThread(operation.Finish);
            }
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null);
    }
}
