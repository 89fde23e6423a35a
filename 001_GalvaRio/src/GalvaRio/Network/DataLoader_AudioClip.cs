/*
 * Loads an AudioClip through UnityWebRequestMultimedia with the audio type chosen by the caller;
 * DataLoader.Create sets it from param[0], "ogg" or "wav", and defaults to MPEG.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    /// <summary>
    /// loader for audio clip
    /// </summary>
    public class DataLoader_AudioClip<T> : DataLoader_SpecialUnityWebRequest<T> where T : class
    {
        AudioType audioType;
        public DataLoader_AudioClip(string _url, System.Action<T> _successCallBack, System.Action<string> _errorCallback, AudioType _audioType, bool _asyncLoad = true)
            : base(_url, _successCallBack, _errorCallback, _asyncLoad)
        {
            audioType = _audioType;
            StartLoad();
        }
        protected override bool IsTypeValid()
        {
            // Any T other than AudioClip fails the base constructor's type check.
            return typeof(T) == typeof(AudioClip);
        }

        protected override void StartLoad_SendRequest()
        {
            uwr = UnityWebRequestMultimedia.GetAudioClip(url, audioType);
            loadOperation = uwr.SendWebRequest();
        }

        protected override void LoadFinished_RetrieveData()
        {
            try
            {
                AudioClip audioClip = DownloadHandlerAudioClip.GetContent(uwr);
                loadedData = (T)((object)audioClip);
            }
            catch
            {
                // If the clip cannot be read, loadedData becomes null, but LoadFinished has
                // already set success, so finish callbacks receive null.
                Debug.LogError("DataLoader_AudioClip.LoadFinished_RetrieveData(): retrieve failed.");
                loadedData = null;
            }
        }

    }
}
