/*
 * Shared base for loaders whose request comes from a Unity helper; subclasses only create uwr and
 * read its content, while this class answers the done, error and message queries and frees the
 * request.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    /// <summary>
    /// modified special produced UnityWebRequest data loader.
    /// data type: assetbundle, texture, audioclip
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class DataLoader_SpecialUnityWebRequest<T> : DataLoader<T> where T : class
    {
        protected UnityWebRequest uwr;

        protected DataLoader_SpecialUnityWebRequest(string _url, System.Action<T> _successCallBack, System.Action<string> _errorCallback, bool _asyncLoad = true)
            : base(_url, _successCallBack, _errorCallback, _asyncLoad) { }

        protected override bool IsRequestDone()
        {
            if (uwr == null)
                return false;
            return uwr.isDone;
        }
        protected override bool IsRequestError()
        {
            return !string.IsNullOrEmpty(uwr.error);
        }
        protected override string GetErrorMessage()
        {
            return uwr.error;
        }
        protected override void DisposeResource()
        {
            base.DisposeResource();
            if (uwr != null)
            {
                // CancelLoad calls DisposeResource before setting finished, so a cancelled request
                // is aborted here, while one ended through LoadFinished is only disposed. Clearing
                // uwr makes a second call do nothing.
                if (!finished)
                    uwr.Abort();
                uwr.Dispose();
                uwr = null;
            }
        }
    }
}
