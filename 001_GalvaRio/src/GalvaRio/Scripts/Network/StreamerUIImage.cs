/*
 * Fetches a sprite from a URL and shows it in a UI Image. When caching is off or local storage is
 * missing, it loads directly; otherwise it goes through the cache manager. On success the image
 * becomes opaque white and OnSuccess runs. ClearContent removes the sprite and makes the image
 * fully transparent.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using GalvaRio.IO;

namespace GalvaRio.Network {
    public class StreamerUIImage : ContentStreamerBaseComponent {
        [SerializeField]
        Image targetImage;

        public void StartRetrieveImage(string newUrl, Action successCallback, Action<string> failCallback, params string[] param) {
            SetInitialParameter(newUrl, successCallback, failCallback);
            if(noCache || !PlatformSpec.hasLocalStorage) {
                // The direct path hands failCallback straight to the loader, while the cached path
                // goes through OnFail.
                DataLoader.Create<Sprite>(url, SetImage, failCallback, true, param);
            }
            else {
                // Falls back to this component as the context when none is set.
                CacheManager.RetrieveUnityObjAsync<Sprite>(url, useContext == null ? this : useContext, SetImage, OnFail, param);
            }
        }

        private void SetImage(Sprite sprite) {
            targetImage.color = Color.white;
            targetImage.sprite = sprite;
            OnSuccess();
        }

        public override void ClearContent() {
            targetImage.sprite = null;
            targetImage.color = new Color(0f, 0f, 0f, 0f);
        }
    }
}
