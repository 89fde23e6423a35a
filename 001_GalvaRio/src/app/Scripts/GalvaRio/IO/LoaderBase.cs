/*
 * Holds the shared status of a load request: its URL and the started, finished, success and error
 * fields that subclasses set as they run. ContextLoaderBase adds a MonoBehaviour context that can
 * be swapped during a load, and it tells an async subclass through ContextReplaced.
 */
using UnityEngine;


namespace GalvaRio.IO
{
    public abstract class LoaderBase
    {
        public string url { get; protected set; }
        public bool started { get; protected set; }
        public bool finished { get; protected set; }
        public bool success { get; protected set; }
        public string errorMessage { get; protected set; }
        public abstract bool isAsync { get; protected set; }

        /// <summary>
        /// True only after a load has both started and finished without success.
        /// </summary>
        public bool HasError()
        {
            return started && finished && !success;
        }

        protected void SetError(string _msg)
        {
            // An error also marks the load as started and finished, so HasError reports it even
            // when the failure came before the load started.
            finished = started = true;
            success = false;
            errorMessage = _msg;
        }

        protected LoaderBase(string _url)
        {
            url = _url;
            success = finished = started = false;
            errorMessage = string.Empty;
            Debug.LogFormat("{0} created.\r\nurl={1}", GetType().Name, url);
        }

        public abstract void CancelLoad();
        protected abstract void StartLoad();
        protected abstract void LoadFinished();
    }

    public abstract class ContextLoaderBase : LoaderBase
    {
        protected MonoBehaviour context;
        protected abstract void ContextReplaced();

        protected ContextLoaderBase(string _url, MonoBehaviour _context)
            : base(_url)
        {
            context = _context;
        }

        public void ReplaceContext(MonoBehaviour newContext)
        {
            if (finished || newContext == null || newContext == context)
            {
                return;
            }
            context = newContext;
            // Before the load starts, or for a synchronous loader, only the field changes and
            // ContextReplaced is not called.
            if (started && isAsync)
            {
                ContextReplaced();
            }
        }
    }
}
