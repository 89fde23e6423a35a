/*
 * Downloads a url with a plain UnityWebRequest GET and turns the raw bytes into T through a
 * converter function. The constructor picks the converter, either the one passed in or a built-in
 * one for string, Texture2D, Sprite or byte arrays, and then calls StartLoad, which sends the
 * request. When the base class sees the request done, it calls LoadFinished_RetrieveData to
 * convert the buffered bytes, and afterwards DisposeResource to free the request.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    /// <summary>
    /// General type data loader, user need to convert original data manually
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DataLoaderGeneral<T> : DataLoader<T> where T : class
    {
        protected UnityWebRequest www;

        //data convert function for loader
        protected Func<Byte[], T> dataConverter;
        protected Byte[] loadedByte;
        public DataLoaderGeneral(string _url, Action<T> _successCallBack, Action<string> _errorCallback, Func<Byte[], T> _converter, bool _asyncLoad = true)
                : base(_url, _successCallBack, _errorCallback, _asyncLoad)
        {
            //if error at base constructor
            if (finished == true && success == false)
                return;
            // DataLoader.Create always passes a null converter here, so for loaders built by
            // Create the type of T alone decides which converter is used.
            dataConverter = _converter;
            //generally loader converter
            if (dataConverter == null)
                SelectKnownConverter();
            // converter is null
            if (dataConverter == null)
            {
                // Any other T with no converter, such as a custom class, ends here and StartLoad
                // is never called, so no request is sent.
                SetError("DataLoader: Converter is empty and it's not a known convertable type. Type=" + typeof(T));
                InvokeErrorCallback();
                return;
            }
            StartLoad();
        }
        /// <summary>
        /// use base loader, without conversion    
        /// </summary>
        protected void SelectKnownConverter()
        {
            // Create sends Texture2D and Sprite to DataLoader_Texture, so the texture and sprite
            // converters below are used only when this class is constructed directly.
            if (typeof(T) == typeof(string))
                dataConverter = ToStringConverter;
            else if (typeof(T) == typeof(Texture2D))
                dataConverter = ToTexture2DConverter;
            else if (typeof(T) == typeof(Sprite))
                dataConverter = ToSpriteConverter;
            else if (typeof(T) == typeof(Byte[]))
                dataConverter = OriginalData;
        }

        protected override void StartLoad_SendRequest()
        {
            www = UnityWebRequest.Get(url);
            loadOperation = www.SendWebRequest();
        }

        protected override bool IsRequestDone()
        {
            if (www == null)
                return false;
            return www.isDone;
        }
        protected override bool IsRequestError()
        {
            // Any non-empty error text from the request counts as failure, and LoadFinished then
            // takes the error path instead of converting data.
            return !string.IsNullOrEmpty(www.error);
        }

        protected override string GetErrorMessage()
        {
            return www.error;
        }

        protected override void LoadFinished_RetrieveData()
        {
            loadedByte = www.downloadHandler.data;
            // Runs only after IsRequestError returned false; a converter that returns null still
            // leaves the load marked as successful.
            loadedData = dataConverter(loadedByte);
        }
        protected override void DisposeResource()
        {
            www.Dispose();
            base.DisposeResource();
        }
        // byte to T

        private T ToStringConverter(Byte[] inputData)
        {
            return (T)((object)Encoding.UTF8.GetString(inputData));
        }

        private T ToTexture2DConverter(Byte[] inputData)
        {
            // Convert byte to texture and return
            TextureFormat format = TextureFormat.RGBA32;
            if (PlatformSpec.IsApple())
                format = TextureFormat.PVRTC_RGBA4;
            Texture2D texture = new Texture2D(2, 2, format, false);
            texture.LoadImage(inputData);
            // Decoded images no larger than 8 pixels on both sides are rejected: 8x8 returns null,
            // while 8x16 or 16x8 is kept because only one side must reach 9.
            if (texture.width < 9 && texture.height < 9)
            {
                Debug.LogWarning("UnityObjectLoader texture has error.");
                UnityEngine.Object.Destroy(texture);
                return null;
            }
            return (T)((object)texture);
        }

        private T ToSpriteConverter(Byte[] inputData)
        {
            TextureFormat format = TextureFormat.RGBA32;
            if (PlatformSpec.IsApple())
                format = TextureFormat.PVRTC_RGBA4;
            Texture2D spriteTexture = new Texture2D(2, 2, format, false);
            if (!spriteTexture.LoadImage(inputData))
            {
                UnityEngine.Object.Destroy(spriteTexture);
                return null;
            }
            spriteTexture.wrapMode = TextureWrapMode.Clamp;
            // The rect spans the whole texture, for example 0,0 to 256x128, and the zero pivot
            // vector places the pivot at the bottom-left corner.
            Sprite sprite = Sprite.Create(spriteTexture, new Rect(0, 0, spriteTexture.width, spriteTexture.height), new Vector2());

            return (T)((object)sprite);
        }
        private T OriginalData(Byte[] inputData)
        {
            return (T)((object)inputData);
        }
    }
}
