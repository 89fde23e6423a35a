/*
 * Loads a texture from a URL, either directly or through the cache depending on noCache and local
 * storage support, and shows it in a RawImage. On success the image's rect is resized to match the
 * texture's aspect ratio under the chosen ScaleType. ClearContent puts back the size recorded just
 * before that resize.
 */
using System;
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;
using GalvaRio.IO;

namespace GalvaRio.Network {
    public class StreamerUIRawImage : ContentStreamerBaseComponent {
        [SerializeField]
        private RawImage targetImage;
        [SerializeField]
        private Color defaultColor;
        private float initialAspectRatio;
        private Vector2 initialRectSize = Vector2.zero;

        /// <summary>
        /// None keeps the rect as it is. FitParent shrinks one side so the whole image fits, and
        /// CropFill grows one side so the rect is fully covered.
        /// </summary>
        public enum ScaleType { None, FitParent, CropFill }

        [SerializeField]
        private ScaleType scaleType = ScaleType.FitParent;

        private void Awake() {
        }

        public void StartRetrieveImage(string newUrl, Action successCallback, Action<string> failCallback, params string[] param) {
            SetInitialParameter(newUrl, successCallback, failCallback);

            // The cache is used only when noCache is off and the platform has local storage. The
            // cached load runs on useContext when it is set, and otherwise on this component.
            var useCache = !(noCache || !PlatformSpec.hasLocalStorage);

            if(!useCache) {
                DataLoader.Create<Texture2D>(url, RetrieveTexture_Success, failCallback, true, param);
            } else {
                CacheManager.RetrieveUnityObjAsync<Texture2D>(url, useContext == null ? this : useContext, RetrieveTexture_Success, failCallback, param);
            }
        }

        private void RetrieveTexture_Success(Texture2D newTexture) {
            SetImage(newTexture);
            OnSuccess();
        }

        public void SetImage(Texture2D newTexture) {
            if(targetImage == null || newTexture == null) return;
            // White removes any tint, so the texture shows in its own colours.
            targetImage.color = Color.white;
            targetImage.texture = newTexture;
            var targetImgAspect = 1f * newTexture.width / newTexture.height;


            if(targetImage.rectTransform == null) return; // using result image directly.
            // The size is taken from the rect at each call, so ClearContent restores the size in
            // place just before the latest image.
            initialRectSize = targetImage.rectTransform.rect.size;
            initialAspectRatio = 1f * targetImage.rectTransform.rect.width / targetImage.rectTransform.rect.height;
            if(scaleType != ScaleType.None && targetImgAspect != initialAspectRatio) {
                AdjustAspect(targetImgAspect);
            }    
        }

        //    ParentWidth   CurHeight
        // = --------   =  ---------
        //  ParentHeight   CurWidth
        /// <summary>
        /// 根据传入的新图像的宽高比，改变image组件的大小使图片展示完整并完全填充父窗口。
        /// <para>缩放行为默认是fitParent</para>
        /// </summary>
        /// <param name="targetImgAspect"></param>
        private void AdjustAspect(float targetImgAspect) {
            // Example with a 400 by 400 rect (aspect 1): a 2.0 image gets height 400/2 = 200 under
            // FitParent and width 400*2 = 800 under CropFill. A 0.5 image gets width 200 under
            // FitParent and height 800 under CropFill.
            if(scaleType == ScaleType.None || targetImgAspect == initialAspectRatio) return;
            
            if(targetImgAspect > initialAspectRatio) {
                if(scaleType == ScaleType.FitParent) {
                    var newHeight = initialRectSize.x / targetImgAspect;
                    targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
                } else if(scaleType == ScaleType.CropFill) {
                    var newWidth = initialRectSize.y * targetImgAspect;
                    targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
                }
            } else {
                if(scaleType == ScaleType.FitParent) {
                    var newWidth = initialRectSize.y * targetImgAspect;
                    targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, newWidth);
                } else if(scaleType == ScaleType.CropFill) {
                    var newHeight = initialRectSize.x / targetImgAspect;
                    targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
                }
            }
        }

        public override void ClearContent() {
            targetImage.texture = null;
            targetImage.color = defaultColor;
            // A zero size means SetImage never recorded a size, so nothing is restored.
            if(!initialRectSize.Equals(Vector2.zero)) {
                targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, initialRectSize.x);
                targetImage.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, initialRectSize.y);
            }
        }


        /// <summary>
        /// Adds an entry to the component's menu in the Unity editor that logs the current rect
        /// size.
        /// </summary>
        [ContextMenu("testfeature")]
        private void ContextTestOutput() {
            Debug.Log("size rects=" + targetImage.rectTransform.rect.width + " " + targetImage.rectTransform.rect.height);
        }

    }
}
