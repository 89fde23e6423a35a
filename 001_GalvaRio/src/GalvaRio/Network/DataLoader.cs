using GalvaRio.IO;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    using Object = System.Object;

    /// <summary>
    /// Base class of all data loader
    /// The following data types currently are supported. If T type is what you need, you can create DataLoaderGeneral<T> directly. Make own converter or get data directly. data type: string, texture
    /// </summary>
    public abstract class DataLoader : LoaderBase
    {
        /// <summary>
        /// Subclasses set this in StartLoad_SendRequest. The async path subscribes to its completed
        /// event.
        /// </summary>
        protected AsyncOperation loadOperation;

        /// <summary>
        /// Returns null when U is not exactly the loader's own type.
        /// </summary>
        public abstract U GetLoadedData<U>() where U : class;
        /// <summary>
        /// Lets CacheManager attach callbacks without knowing the loader's type argument.
        /// </summary>
        public abstract void AddCallback<U>(Action<U> _finishCallback, Action<string> _errorCallback) where U : class;

        public override bool isAsync { get; protected set; }
        protected DataLoader(string _url) : base(_url) { }

        /// <summary>
        /// Generate the corresponding raw data loader according to the type of the input
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="_url"></param>
        /// <param name="_successCallBack"></param>
        /// <param name="_errorCallback"></param>
        /// <param name="_asyncLoad"></param>
        /// <returns></returns>
        public static DataLoader Create<T>(string _url, System.Action<T> _successCallBack, System.Action<string> _errorCallback, bool _asyncLoad = true, params string[] param)
            where T : class
        {
            // texture loader
            if (typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Sprite))
            {
                // These defaults apply when param has fewer than three entries or fails to parse.
                FilterMode filter = FilterMode.Bilinear;
                int aniso = 1;
                bool isMipmap = NetworkConstant.SETTING_TEXTURE_DEFAULTMIPMAP;
                if (param.Length >= 3)
                {
                    // Values are parsed in order, so a failure keeps the values parsed before it.
                    // For example, {"Point","x","true"} gives a Point filter, aniso 1 and the
                    // default mipmap setting.
                    try
                    {
                        filter = (FilterMode)Enum.Parse(typeof(FilterMode), param[0]);
                        aniso = int.Parse(param[1]);
                        isMipmap = bool.Parse(param[2]);
                    }
                    catch(Exception e)
                    {
                        Debug.LogError("DataLoader.Create(): type Texture or Sprite, parameter format is incorrect! e="+e.Message);
                    }
                }
                return new DataLoader_Texture<T>(_url, _successCallBack, _errorCallback, filter, aniso, isMipmap, _asyncLoad);
            }
            // audioclip loader
            else if (typeof(T) == typeof(AudioClip))
            {
                // MPEG is the default. Only the exact lowercase strings "ogg" and "wav" change it.
                AudioType _audioType = AudioType.MPEG;
                if (param != null && param.Length > 0)
                {
                    switch (param[0])
                    {
                        case "ogg":
                            _audioType = AudioType.OGGVORBIS;
                            break;
                        case "wav":
                            _audioType = AudioType.WAV;
                            break;
                    }
                }
                return new DataLoader_AudioClip<T>(_url, _successCallBack, _errorCallback, _audioType, _asyncLoad);
            }
            // General loader. Users need to imput convert function or use known convertable type.
            else
                return new DataLoaderGeneral<T>(_url, _successCallBack, _errorCallback, null, _asyncLoad);
        }
    }

    /// <summary>
    /// data loader class. default use local modified UnityWebRequest, but spec produced data type for special load handling.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class DataLoader<T> : DataLoader where T : class
    {
        public T loadedData { get; protected set; }

        protected DataLoader(string _url, System.Action<T> _successCallBack, System.Action<string> _errorCallback, bool _asyncLoad = true)
            : base(_url)
        {
            // On a bad type or URL the error callback fires inside the constructor, before the
            // caller holds the loader. The callbacks are not stored.
            if (!IsTypeValid())
            {
                SetError("DataLoader: type is not valid, type=" + typeof(T));
                _errorCallback?.Invoke(errorMessage);
                return;
            }
            if(!GalvaRioUtility.IsUrlValid(_url))
            {
                SetError("DataLoader: url not valid");
                _errorCallback?.Invoke(errorMessage);
                return;
            }
            loadedData = null;
            finishCallback = _successCallBack;
            errorCallback = _errorCallback;
            isAsync = _asyncLoad;
        }

        /// <summary>
        /// These are events, so several callers waiting on one request all get notified.
        /// </summary>
        protected event Action<T> finishCallback;
        protected event Action<string> errorCallback;


        /// <summary>
        /// Check whether manager T type is suppport by this data loader.
        /// </summary>
        /// <returns></returns>
        protected virtual bool IsTypeValid()
        {
            // all type are support, because general loader need to use any type.
            return true;
        }

        protected void ClearCallback()
        {
            finishCallback = null;
            errorCallback = null;
        }

        /// <summary>
        /// Unlike the typed overload, this adds handlers even after the load has finished, so the
        /// caller must check finished first. A U that differs from the loader's type gets null.
        /// </summary>
        public override void AddCallback<U>(Action<U> _finishCallback, Action<string> _errorCallback)
        {
            if (_errorCallback != null)
                errorCallback += _errorCallback;
            if (_finishCallback != null)
                finishCallback += (T t) => { _finishCallback(GetLoadedData<U>()); };
        }
        /// <summary>
        /// add callback to dataloader
        /// </summary>
        /// <param name="_finishCallback"></param>
        /// <param name="_errorCallback"></param>
        public void AddCallback(Action<T> _finishCallback, Action<string> _errorCallback)
        {
            // Once the load has finished, new handlers are ignored and will never be called.
            if (finished == false)
            {
                if (_finishCallback != null)
                    finishCallback += _finishCallback;
                if (_errorCallback != null)
                    errorCallback += _errorCallback;
            }
        }



        /// <summary>
        /// Invoked by required object if it need to get the large data.
        /// </summary>
        /// <returns></returns>
        public T GetLoadedData()
        {
            return loadedData;
        }
        /// <summary>
        /// Invoked by required object if it need to get the large data.
        /// </summary>
        /// <returns></returns>
        public override U GetLoadedData<U>()
        {
            // Only an exact type match is returned. A base type such as Object as U yields null.
            if (typeof(T) == typeof(U))
                return (U)((Object)loadedData);
            else
            {
                Debug.LogError("DataLoader<T>.GetLoadedData<U>() type doesn't match. Loader Type=" + typeof(T) + " requested Type=" + typeof(U));
                return null;
            }
        }

        /// <summary>
        /// Sealed, so subclasses only supply the request steps. A loader that finished with an
        /// error never restarts, and started blocks a second send.
        /// </summary>
        sealed protected override void StartLoad()
        {
            // if loaded, exit the function
            if (finished && !success)
                return;
            // if start downloading data, exit the function
            if (started)
                return;

            StartLoad_SendRequest();
            if (isAsync)
                loadOperation.completed += DownloadOperationCompleted;
            else
            {
                DownloadDataSync();
            }

            // On the sync path, started is set only after the load has already completed.
            started = true;
        }
        protected override void LoadFinished()
        {
            Debug.Log(GetType().Name + " LoadFinished. \r\nurl=" + url);

            // success reflects only the request. A converter returning null still counts as
            // success.
            if (!IsRequestError())
            {
                success = true;
                LoadFinished_RetrieveData();
                InvokeFinishedCallback();
            }
            else
            {
                errorMessage = this.GetType().Name + ": " + GetErrorMessage();
                Debug.LogError(GetType().Name + " async failed, error=" + GetErrorMessage() + " \r\nurl=" + url);
                success = false;
                InvokeErrorCallback();
            }
            // finished is set after the callbacks run, so it is still false while they execute.
            finished = true;
        }

        // download using sync way
        protected void DownloadDataSync()
        {
            // The sync path polls the calling thread until the request reports done.
            while (!IsRequestDone()) { }
            LoadFinished();
            DisposeResource();
        }

        // call back of unitywebrequest finish downloading
        protected void DownloadOperationCompleted(AsyncOperation operation)
        {
            // This skips LoadFinished when CancelLoad has already marked the loader finished.
            if (!finished)
                LoadFinished();
            DisposeResource();
        }
        //Cancel loading operation
        sealed public override void CancelLoad()
        {
            if (loadOperation != null)
            {
                loadOperation = null;
            }
            DisposeResource();
            // finished is set after DisposeResource, so DataLoader_SpecialUnityWebRequest sees an
            // unfinished request and aborts it. success stays false.
            finished = true;
        }
        protected virtual void DisposeResource()
        {
            // Clearing the handlers releases the objects they capture and prevents a second
            // invocation.
            ClearCallback();
        }
        protected void InvokeFinishedCallback()
        {
            if (finishCallback != null)
                finishCallback(loadedData);
        }
        protected void InvokeErrorCallback()
        {
            if (errorCallback != null)
                errorCallback(errorMessage);
        }

        protected abstract void StartLoad_SendRequest();
        protected abstract void LoadFinished_RetrieveData(); //get downloaded data.
        protected abstract bool IsRequestDone();
        protected abstract bool IsRequestError();
        protected abstract string GetErrorMessage();
    }
}
