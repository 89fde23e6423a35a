/*
 * Downloads data from a URL and turns the received bytes into a T. When T is string, the trimmed
 * UTF-8 text itself is the result; otherwise the text is deserialized as JSON with
 * Newtonsoft.Json. The converter is handed to the base loader. An optional raw callback also gets
 * the untrimmed text after a successful load.
 */
using System;
using GalvaRio;
using GalvaRio.Network;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;

namespace GalvaRio.Network {
    public class JsonLoader<T> : DataLoaderGeneral<T> where T : class {
        public JsonLoader(string _url, Action<T> _successCallBack, Action<string> _successRawCallback, Action<string> _errorCallback) : base(_url, _successCallBack, _errorCallback, ObjectConverter, true) {
            successRawCallback = _successRawCallback;
        }
        private Action<string> successRawCallback;

        protected override void LoadFinished() {
            base.LoadFinished();
            if(success && successRawCallback != null) {
                // Decodes the same bytes as the converter but without trimming, so surrounding
                // whitespace reaches the raw callback.
                var jsonStr = Encoding.UTF8.GetString(loadedByte);
                successRawCallback(jsonStr);
            }
        }
        protected static T ObjectConverter(byte[] inputData) {
            T result = null;
            string jsonStr = Encoding.UTF8.GetString(inputData).Trim();
            // Returns the text as-is instead of parsing it as a JSON string literal.
            if(typeof(T) == typeof(string)) result = jsonStr as T;
            else
            result = JsonConvert.DeserializeObject<T>(jsonStr);
            return result;
        }
    }
    public class JsonLoader : JsonLoader<string> {
        /// <summary>
        /// Passes null for the raw callback, so only the converted-string callback fires.
        /// </summary>
        public JsonLoader(string _url, Action<string> _successCallBack, Action<string> _errorCallback) : base(_url, _successCallBack, null, _errorCallback) { }
    }
}
