/*
 * Loads one asset of type T by name from an AssetBundle obtained through AssetBundleContainer,
 * then passes it to a callback. The constructor starts the load at once. The short form loads
 * synchronously with no MonoBehaviour, and the long form by default polls an AssetBundleRequest in
 * a coroutine on the given context. Both paths end in LoadFinished, whose finished flag stops the
 * callback from firing twice.
 */
using UnityEngine;
using System.Collections;
using System;

namespace GalvaRio.IO
{
    public class AssetBundleLoader<T> : ContextLoaderBase
        where T : UnityEngine.Object
    {
        private string bundleName;
        Action<T> callBack;
        AssetBundleRequest request;
        public T loadedData { get; private set; }
        public override bool isAsync { get; protected set; }

        public AssetBundleLoader(string assetBundleName, string resourceName, Action<T> _callBack)
            : this(null, assetBundleName, resourceName, _callBack, false)
        {
        }

        public AssetBundleLoader(MonoBehaviour _context, string assetBundleName, string resourceName, Action<T> _callBack, bool _isAsync = true)
            : base(resourceName, _context)
        {
            callBack = _callBack;
            isAsync = _isAsync;
            this.bundleName = assetBundleName;
            // This runs from the constructor, so callBack, isAsync and bundleName must be assigned
            // before it.
            StartLoad();
        }

        protected override void StartLoad()
        {
            // If the bundle failed to load, GetBundle returns null and the load call throws here.
            // The catch then records the error and passes null to the callback. Exceptions raised
            // later inside the coroutine are not caught here.
            try
            {
                if (isAsync)
                {
                    StartLoadAsync();
                }
                else
                {
                    StartLoadSync();
                }
                started = true;
            }
            catch
            {
                string error = "AssetBundleLoader: load failed, name=" + url + " bundlename=" + bundleName;
                Debug.LogError(error);
                // If the exception came from the callback inside LoadFinished, finished is already
                // true, so the callback is not called a second time.
                if (!finished)
                {
                    SetError(error);
                    if (callBack != null)
                    {
                        callBack(null);
                    }
                }
            }
        }

        private void StartLoadAsync()
        {
            request = AssetBundleContainer.GetBundle(bundleName).LoadAssetAsync<T>(url);
            context.StartCoroutine(StartDownloadIEnum());
        }

        private void StartLoadSync()
        {
            loadedData = AssetBundleContainer.GetBundle(bundleName).LoadAsset<T>(url);
            LoadFinished();
        }

        private IEnumerator StartDownloadIEnum()
        {
            while (!request.isDone)
            {
                yield return null;
            }

            loadedData = request.asset as T;
            LoadFinished();
        }

        protected override void ContextReplaced()
        {
            // Starts a new coroutine that polls the same request on the replacement context. The
            // guard in LoadFinished stops a second callback if both coroutines complete.
            context.StartCoroutine(StartDownloadIEnum());
        }

        protected override void LoadFinished()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            // If the asset name or type is not in the bundle, success is false and the callback
            // receives null.
            success = loadedData != null;
            if (callBack != null)
            {
                callBack(loadedData);
            }
        }

        public override void CancelLoad()
        {
        }
    }
}
