/*
 * Base for streaming components that keeps a target url, a MonoBehaviour context for coroutines
 * and a one-shot pair of result callbacks. A callback only fires if SetInitialParameter stored it
 * before OnSuccess or OnFail runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GalvaRio.Network
{
    public abstract class ContentStreamerBaseComponent : MonoBehaviour
    {
        [SerializeField] protected bool noCache; // normally this value doesn't set in inspector, but set from script
        protected string url;
        protected MonoBehaviour useContext; //Monobehaviour context, which StartCoroutine will use

        public abstract void ClearContent();

        protected event System.Action successEvent;
        protected event System.Action<string> failEvent;

        public void SetContext(MonoBehaviour newContext)
        {
            useContext = newContext;
        }

        /// <summary>
        /// Plain assignment replaces any earlier callbacks instead of adding to them, so only the
        /// latest pair hears the result.
        /// </summary>
        protected void SetInitialParameter(string targetUrl, System.Action successCallback, System.Action<string> failCallback)
        {
            successEvent = successCallback;
            failEvent = failCallback;
            url = targetUrl;
        }
        protected void OnSuccess()
        {
            successEvent?.Invoke();
            // Clearing after invoking makes a stored success callback fire at most once.
            successEvent = null;
        }
        protected void OnFail(string msg)
        {
            failEvent?.Invoke(msg);
            failEvent = null;
        }
    }
}
