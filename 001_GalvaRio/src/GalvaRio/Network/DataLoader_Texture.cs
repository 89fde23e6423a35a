/*
 * Loads an image through UnityWebRequestTexture and keeps it as a Texture2D with the filter,
 * anisotropy and mipmap settings given to the constructor. During LoadFinished, IsRequestError
 * first checks the decoded texture; then LoadFinished_RetrieveData builds the final texture and,
 * for Sprite loaders, a sprite from it. GetLoadedData can hand out either type from one loader,
 * which lets a cached loader answer both Texture2D and Sprite requests for the same url.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GalvaRio.Network
{
    /// <summary>
    /// loader for texture
    /// </summary>
    public class DataLoader_Texture<T> : DataLoader_SpecialUnityWebRequest<T> where T : class
    {
        private FilterMode targetFilterMode = FilterMode.Bilinear;
        private int targetAnisoLevel = 1;
        
        private Sprite loadedSprite;
        private Texture2D loadedTexture;
        private bool enableMipmap;
        public DataLoader_Texture(string _url, System.Action<T> _successCallBack, System.Action<string> _errorCallback, FilterMode _filterMode, int _anisoLevel, bool _mipmap, bool _asyncLoad = true)
            : base(_url, _successCallBack, _errorCallback, _asyncLoad)
        {
            targetFilterMode = _filterMode;
            targetAnisoLevel = _anisoLevel;
            enableMipmap = _mipmap;
            StartLoad();
        }
        Texture2D GetTextureFromRequest()
        {
            return DownloadHandlerTexture.GetContent(uwr);
        }
        protected override bool IsTypeValid()
        {
            return typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Sprite);
        }
        protected override bool IsRequestError()
        {
            if (base.IsRequestError())
                return true;
            //UNITY BUG: when get pvr format texture on apple/ipad, unitywebrequest will return only content 8x8 red texture.

            Texture2D texture = GetTextureFromRequest();
            // An 8x8 texture whose centre pixel at 4,4 is red counts as a failed request, so
            // LoadFinished reports an error and success stays false.
            if (texture.width == 8 && texture.height == 8 && texture.GetPixel(4, 4).EqualColor(Color.red))
            {
                Debug.LogError("DataLoader_Texture<T>.IsRequestError() the file seems have unsupported format.");
                return true;
            }

            return false;
        }

        //Because all texture format are converted into Texture2D, only the final type differs.
        public override U GetLoadedData<U>()
        {
            if (typeof(U) == typeof(Texture2D))
                return (U)((object)loadedTexture);

            if (typeof(U) == typeof(Sprite))
            {
                // A loader created for Texture2D builds the sprite lazily on the first Sprite
                // request and reuses it afterwards.
                if (loadedSprite == null)
                    GenerateSprite();
                return (U)((object)loadedSprite);
            }
            Debug.LogError("DataLoader_Texture<T>.GetLoadedData<U>() This is not an texture or sprite type! requested Type=" + typeof(U));
            return null;
        }

        protected override void StartLoad_SendRequest()
        {
            uwr = UnityWebRequestTexture.GetTexture(url);
            loadOperation = uwr.SendWebRequest();
        }

        IEnumerator StartLoad_SendRequest_Delay()
        {
            yield return null;
            uwr = UnityWebRequestTexture.GetTexture(url);
            yield return null;
            loadOperation = uwr.SendWebRequest();
        }

        protected override void LoadFinished_RetrieveData()
        {
            // mipmap used on downloader level. Because of some unknown issue, otherwise it will be too slow. 
            if (enableMipmap)
            {
                // With mipmaps on, the request's texture only supplies size and format. A new
                // texture with a mip chain is filled from the raw downloaded bytes, and the
                // request's copy is destroyed.
                Texture2D tex = GetTextureFromRequest();
                loadedTexture = new Texture2D(tex.width, tex.height, tex.format, true);
                loadedTexture.LoadImage(uwr.downloadHandler.data);
                Object.Destroy(tex);
            }
            else
                loadedTexture = GetTextureFromRequest();

            loadedTexture.filterMode = targetFilterMode;
            loadedTexture.anisoLevel = targetAnisoLevel;
            loadedTexture.wrapMode = TextureWrapMode.Clamp;
            // Apply uploads the texture and recalculates mipmaps only when enableMipmap is true.
            loadedTexture.Apply(enableMipmap);

            if (typeof(T) == typeof(Texture2D))
                loadedData = (T)((object)loadedTexture);
            else if (typeof(T) == typeof(Sprite))
            {
                GenerateSprite();
                loadedData = (T)((object)loadedSprite);
            }
        }

        void GenerateSprite()
        {
            // The sprite covers the whole texture with a zero pivot at the bottom-left corner; for
            // example, a 512x256 texture gives a 512x256 sprite.
            loadedSprite = Sprite.Create(loadedTexture, new Rect(0, 0, loadedTexture.width, loadedTexture.height), new Vector2());
        }
    }
}
