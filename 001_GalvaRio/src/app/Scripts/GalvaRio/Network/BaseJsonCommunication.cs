/*
 * Specializes the request base for servers that answer in JSON. The upload is a WWWForm, passed
 * directly or built from a JSON string, and is sent url-encoded as a POST body or a GET query. The
 * response must look like a JSON object before Json.NET deserializes it into T. BASE_ADDRESS is
 * empty, so the sub URL must be the whole address.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;


namespace GalvaRio.Network
{
    public class BaseJsonCommunication<T> : BaseCommunication<T, WWWForm> where T : class
    {
        public BaseJsonCommunication(string _subURL, string _method, string _uploadJson, Action<T> _successCallback, Action<string> _netErrorCallback, bool _showLog = true)
            : base(_subURL, _method, JsonToWWWForm(_uploadJson), _successCallback, _netErrorCallback, _showLog)
        {
        }

        public BaseJsonCommunication(string _subURL, string _method, WWWForm _uploadData, Action<T> _successCallback, Action<string> _netErrorCallback, bool _showLog = true)
            : base(_subURL, _method, _uploadData, _successCallback, _netErrorCallback, _showLog)
        {
        }

        public override string BASE_ADDRESS
        {
            get
            {
                return string.Empty;
            }
        }

        public override string POST_CONTENT_TYPE
        {
            get
            {
                return "application/x-www-form-urlencoded";
            }
        }

        protected override string CheckResponseError(string responseString)
        {
            if (string.IsNullOrEmpty(responseString))
            {
                return "Request finished, but result is completely empty.";
            }
            // Only the outer characters are checked after trimming. " {"a":1} " passes, while
            // "[1,2]" or a plain-text page fails.
            responseString = responseString.Trim();
            //请求的返回值默认为json
            if (!(responseString.StartsWith("{") && responseString.EndsWith("}")))
            {
                return "Request finished, but result is not a valid json, it's not start with { or end with }.";
            }

            return null;
        }

        protected override T ConvertResponse(string responseString)
        {
            responseString = responseString.Trim();
            // When T is string, the trimmed text is returned as is and Json.NET is skipped.
            if (typeof(T) == typeof(string))
            {
                return (T)(object)responseString;
            }

            T resultInstance = null;
            try
            {
                resultInstance = JsonConvert.DeserializeObject<T>(responseString);
            }
            catch (Exception e)
            {
                // This sets success to false and fires the error callback, so the base class skips
                // the success callback and this method returns null.
                ProcessCommunicationError("Request finished, but json parser has error. \r\nmessage=" + e.Message);
            }

            return resultInstance;
        }

        protected override byte[] ConvertUpload(WWWForm uploadData)
        {
            // The form must not be null, because this runs in the base constructor. For empty
            // input, JsonToWWWForm returns an empty form rather than null.
            return uploadData.data;
        }

        // save a server that response json, but refuse to accept json
        public static WWWForm JsonToWWWForm(string jsonStr)
        {
            WWWForm form = new WWWForm();
            // Null or empty JSON gives an empty form without running JsonToWWWFormConverter.
            if (string.IsNullOrEmpty(jsonStr))
            {
                return form;
            }

            form = JsonConvert.DeserializeObject<WWWForm>(jsonStr, new JsonToWWWFormConverter());
            return form;
        }
    }
}
