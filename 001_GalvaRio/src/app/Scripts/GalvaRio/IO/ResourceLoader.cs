/*
 * Loads one asset of type T from a Resources path and passes it to a callback. The load is either
 * synchronous with no MonoBehaviour, or, by default in the long form, polled through a
 * ResourceRequest in a coroutine on the given context. Loading starts in the constructor, and the
 * finished flag in LoadFinished limits the callback to one call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GalvaRio.IO
{
    public class ResourceLoader<T> : ContextLoaderBase where T : UnityEngine.Object
    {
        Action<T> callBack;
        ResourceRequest request;

        public override bool isAsync { get; protected set; }

        public T loadedData
        {
            get;
            private set;
        }

        public ResourceLoader(string resourceSubPath, Action<T> _callBack)
            : this(null, resourceSubPath, _callBack, false)
        {
        }

        public ResourceLoader(MonoBehaviour _context, string resourceSubPath, Action<T> _callBack, bool _isAsync = true)
            : base(resourceSubPath, _context)
        {
            callBack = _callBack;
            isAsync = _isAsync;
            // This runs from the constructor, so callBack and isAsync must already be set. There
            // is no try/catch here, so an exception, such as a null context on the async path,
            // propagates out of the constructor.
            StartLoad();
        }

        protected override void StartLoad()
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

        private void StartLoadAsync()
        {
            request = Resources.LoadAsync<T>(url);

            context.StartCoroutine(StartDownloadIEnum());
        }

        private void StartLoadSync()
        {
            // Resources.Load returns null for a missing path or a wrong type. That gives success
            // false and a null callback argument.
            loadedData = Resources.Load<T>(url);
            LoadFinished();
        }


        private IEnumerator StartDownloadIEnum()
        {
            while (!request.isDone)
            {
                yield return null;
            }

            loadedData = (T)request.asset;
            LoadFinished();
        }

        protected override void ContextReplaced()
        {
            // Polls the existing request again on the new context. The guard in LoadFinished still
            // limits the callback to one call.
            context.StartCoroutine(StartDownloadIEnum());
        }

        protected override void LoadFinished()
        {
            if (finished)
            {
                return;
            }
            finished = true;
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
