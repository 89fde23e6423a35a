/*
 * Loads a still image for a media scene and shows it on the scene mesh, reporting an error when it
 * cannot. LoadSceneMedia starts a coroutine that raises loadingCount, waits two frames, then asks
 * CacheManager for a Texture2D with success and failure callbacks. Both callbacks go through
 * SetImage, which checks the texture, passes it to the mesh controller or reports error 510, and
 * then lowers loadingCount one frame later. Subclasses decide how the loaded texture is turned
 * into images through ProcessMediaImage.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GalvaRio.Network;

namespace PanoramaVideoDemo.SceneImage
{
    /// <summary>
    /// image type base class
    /// </summary>
    public abstract class ImageSceneScriptBase : MediaSceneScriptBase
    {
        protected override void LoadSceneMedia()
        {
            base.StartCoroutine(LoadMediaImageCoroutine());
        }

        protected IEnumerator LoadMediaImageCoroutine()
        {
            // This increment is matched by the decrement in SetImageFinished, which SetImage
            // schedules on both the success and the failure path.
            loadingCount++;
            yield return null;
            yield return null;
            CacheManager.RetrieveUnityObjAsync<Texture2D>(mediaFileUrl, this, LoadMediaImage_Success, LoadMediaImage_Fail, new string[] { FilterMode.Bilinear.ToString(), 4.ToString(), false.ToString() });
        }

        /// <summary>
        /// Only element 0 of the returned array is shown, so an empty array throws before SetImage
        /// runs.
        /// </summary>
        protected abstract Texture2D[] ProcessMediaImage(Texture2D loadedTexture);

        protected void LoadMediaImage_Success(Texture2D loadedTexture)
        {
            //--try set image
            SetImage(ProcessMediaImage(loadedTexture)[0]);
        }

        protected void LoadMediaImage_Fail(string msg)
        {
            SetImage(null);
        }

        protected override void LoadMediaInteraction_InitManager()
        {
            mediaInteractiveManager.CreateProcessor(MediaInteractive.MIProcessorType.still, timeRef);
        }

        protected void SetImage(Texture2D imageMain, params Texture2D[] imageSubArray)
        {
            bool canShow = true;
            if (imageMain != null)
            {
                // The image is rejected when either side exceeds the GPU limit; for example, with
                // a limit of 8192 a 16384x8192 panorama fails on its width.
                if (imageMain.width > SystemInfo.maxTextureSize || imageMain.height > SystemInfo.maxTextureSize)
                {
                    canShow = false;
                }
            }
            else
            {
                canShow = false;
            }
            if (canShow)
            {
                meshController.SetMediaRendererTexture(imageMain, new Texture2D[0]);
                meshController.SetMediaMeshParameter(new Vector2(imageMain.width, imageMain.height));
            }
            else
            {
                // This branch is reached both for a null image and for an oversized one.
                ErrorCallback(510, GalvaRio.LocalizeReader.GetString("Error_Image_NotPlayable"), "ImageSceneScriptBase.SetImage(): image can't be show. Scene id=" + usedMedia.id + "\r\n url=" + mediaFileUrl, string.Empty);
            }
            // Started in both branches, so loading always finishes even after an error.
            base.StartCoroutine(SetImageFinished());
        }

        protected IEnumerator SetImageFinished()
        {
            yield return null;
            loadingCount--;
        }

        protected void FeatureTest_CheckImageColor(Texture2D image)
        {
            // Logs the colours of four pixels along row y=100, at x values 100 to 400.
            Debug.LogWarning("Feature Test color1=" + image.GetPixel(100, 100));
            Debug.LogWarning("Feature Test color2=" + image.GetPixel(200, 100));
            Debug.LogWarning("Feature Test color3=" + image.GetPixel(300, 100));
            Debug.LogWarning("Feature Test color4=" + image.GetPixel(400, 100));
        }
    }
}
