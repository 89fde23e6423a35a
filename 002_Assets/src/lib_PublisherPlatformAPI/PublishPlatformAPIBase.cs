using GalvaRio;
using System;
using UnityEngine;

namespace PanoramaVideoDemo.Service.PublishPlatfom
{
    /// <summary>
    /// AppManager 封裝的服務：
    /// 定義 Publisher Platform 產品某些限定商品，使用的一些特別的 API/SDK。
    /// 例如 minority report 的認證功能，若 allow initiative call http api 功能不會被 reject 的某些平台產品，則需要使用 API。
    /// </summary>
    public class PublishPlatformAPIBase
    {
        #region Public API

        public PublishPlatformAPIBase()
        {

        }

        public virtual void PreStartDetection(MonoBehaviour context, System.Action<bool, string> callback, params string[] args)
        {
            if (callback != null)
                callback(true, String.Empty);
        }

        public virtual string GetExitAppString()
        {
            return LocalizeReader.GetString("App_Quit_Notify");
        }

        public virtual bool MultiBackExitApp()
        {
            return false;
        }

        #endregion
    }
    public class PublishPlatformAPIOculus : PublishPlatformAPIBase
    {
        public PublishPlatformAPIOculus()
        {

        }
    }
}
