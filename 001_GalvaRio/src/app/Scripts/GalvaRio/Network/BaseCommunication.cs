/*
 * Sends one HTTP request per instance and reports the outcome through callbacks. The constructor
 * does all the setup. It builds the URL from BASE_ADDRESS plus the sub path, converts the upload
 * data through the subclass, attaches it as a POST body or a GET query, logs, and sends. On
 * completion, OnRequestFinished checks the transport error, then the subclass response check, then
 * converts the result and calls the success callback. Any failure goes through
 * ProcessCommunicationError instead. Callers can poll finished and success.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    public abstract class BaseCommunication<D, U> //D : Download data type , U : Upload data type
    {
        protected UnityWebRequest request;
        protected UnityWebRequestAsyncOperation requestOperation;
        /// <summary>
        /// invokes every time when request successes
        /// </summary>
        protected Action<D> callbackMethod;
        protected Action<string> netErrorCallbackMethod;

        /// <summary>
        /// The timeout is in seconds; subclasses may override the 60-second default.
        /// </summary>
        protected virtual int TIME_OUT
        {
            get
            {
                return 60;
            }
        }
        public abstract string POST_CONTENT_TYPE { get; }
        protected byte[] uploadPayload;

        protected string fullURL;

        public abstract string BASE_ADDRESS { get; }

        public bool finished { get; private set; }
        public bool success { get; private set; }

        protected string requestMethod;

        protected float startTime;

        protected abstract D ConvertResponse(string responseString);
        protected abstract byte[] ConvertUpload(U uploadData);

        protected bool showLog;
        protected abstract string CheckResponseError(string responseString);

        /// <summary>
        /// 資料上傳、從下載元取得
        /// </summary>
        /// <param name="_subURL">API名稱</param>
        /// <param name="_uploadData">上傳資料</param>
        /// <param name="_successCallback">回呼方法</param>
        public BaseCommunication(string _subURL, string _method, U _uploadData, Action<D> _successCallback, Action<string> _netErrorCallback, bool _showLog = true)
        {
            finished = false;
            success = false;
            showLog = _showLog;
            // BASE_ADDRESS and ConvertUpload are overridden members called from the base
            // constructor. Their overrides therefore run before the subclass constructor body and
            // must not rely on fields that body sets.
            fullURL = BASE_ADDRESS + _subURL;
            uploadPayload = ConvertUpload(_uploadData);
            requestMethod = _method;
            netErrorCallbackMethod = _netErrorCallback;
            startTime = Time.unscaledTime;

            request = new UnityWebRequest(fullURL, requestMethod);
            request.timeout = TIME_OUT;

            // POST sends the payload as the raw body with the subclass content type. An empty
            // payload is logged as an error but is still sent.
            if (requestMethod.Equals(UnityWebRequest.kHttpVerbPOST))
            {
                if (uploadPayload == null || uploadPayload.Length <= 0)
                {
                    Debug.LogError("BaseCommunication Post nothing is not right.");
                }
                request.uploadHandler = new UploadHandlerRaw(uploadPayload);
                request.uploadHandler.contentType = POST_CONTENT_TYPE;
            }
            else if (requestMethod.Equals(UnityWebRequest.kHttpVerbGET) && uploadPayload != null && uploadPayload.Length > 0)
            {
                // GET reads the payload as UTF-8 and appends it as a query string; for example,
                // sub URL "api/list" with payload "id=5" becomes "api/list?id=5". Other methods
                // send no payload.
                string parameterStr = System.Text.Encoding.UTF8.GetString(uploadPayload);
                request.url += "?" + parameterStr;
            }

            // With these flags set, request.Dispose also disposes the upload and download
            // handlers.
            request.disposeDownloadHandlerOnDispose = true;
            request.disposeUploadHandlerOnDispose = true;

            request.downloadHandler = new DownloadHandlerBuffer();

            callbackMethod = _successCallback;

            LogRequestInfo();

            requestOperation = request.SendWebRequest();
            requestOperation.completed += RequestCompleted;
        }

        private void RequestCompleted(AsyncOperation obj)
        {
            OnRequestFinished();
        }

        protected void ProcessCommunicationError(string errorMessage)
        {
            // finished is set only after the error callback returns, so the callback still sees
            // finished as false.
            success = false;
            Debug.LogError("BaseCommunication CommunicationDetection request.error=" + errorMessage + "\r\n url=" + request.url);
            if (netErrorCallbackMethod != null)
            {
                netErrorCallbackMethod(errorMessage);
            }
            finished = true;
        }

        protected virtual void OnRequestFinished()
        {
            if (!string.IsNullOrEmpty(request.error))
            {
                Debug.LogError("BaseCommunication.OnRequestFinished(), responseCode=" + request.responseCode + " Error=" + request.error);
                ProcessCommunicationError(request.error);
                request.Dispose();
                return;
            }

            string responseStr = request.downloadHandler.text;

            if (showLog)
            {
                Debug.LogFormat("Request finished. url={0} \r\nresponseStr={1}",
                                    request.url,
                                    responseStr);
            }

            string checkState = CheckResponseError(responseStr);
            if (!string.IsNullOrEmpty(checkState))//has some problem
            {
                ProcessCommunicationError(checkState);
                request.Dispose();
                return;
            }
            success = true;
            // ConvertResponse may report an error itself and set success back to false, so success
            // is checked again before the success callback.
            D result = ConvertResponse(responseStr);

            if (callbackMethod != null && success)
            {
                callbackMethod(result);
            }
            finished = true;

            if (request != null)
            {
                request.Dispose();
            }
        }

        public void CancelCommunication()
        {
            Debug.Log("Request aborted. \r\nurl=" + request.url);
            success = false;
            finished = true;
            // The handler is removed before Abort, so the aborted request never reaches
            // OnRequestFinished and neither callback fires.
            requestOperation.completed -= RequestCompleted;
            request.Abort();
            request.Dispose();
        }

        protected void LogRequestInfo()
        {
            if (!showLog)
            {
                return;
            }
            string logStr = "BaseCommunication Request=\r\n";
            // request.url already includes any GET query, while fullURL shows the address before
            // it was added.
            logStr += request.method + " " + request.url + " \r\n";
            logStr += "Original URL: " + fullURL + " \r\n";
            if (request.uploadHandler != null)
            {
                logStr += System.Text.Encoding.UTF8.GetString(request.uploadHandler.data);
            }
            Debug.Log(logStr);
        }
    }
}
