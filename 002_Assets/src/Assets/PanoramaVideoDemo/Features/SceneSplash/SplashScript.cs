/*
 * Shows the splash screen, prepares shared services and then opens the next scene. Start runs in a
 * fixed order: set the overlay canvas, wait one frame, touch the shared singletons, wait for the
 * optional start check, add a one-time delay, then load a scene chosen by the multi-hub setting.
 */
using System.Collections;
using System.Collections.Generic;
using GalvaRio;
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PanoramaVideoDemo.SceneSplash
{
    /// <summary>
    /// 開頭的Splash (Cardboard) Scene
    /// </summary>
    public class SplashScript : MonoBehaviour
    {
		[SerializeField]
		AppStartTest appStartTest;
		[SerializeField]
		GameObject overlayCanvasGO;
		[SerializeField]
		DefaultSphereTextureSetter textureSetter;
		[SerializeField]
		Texture2D multiHubSphereTexture;
		[SerializeField]
		Texture2D splashTexture;

		/// <summary>
		/// Static, so the 2.5 second delay happens only on the first Start in a run; later loads of
		/// this scene skip it.
		/// </summary>
		static bool waited = false;

        private void Awake()
		{
		}

        private void PreLaunchCall()
        {
            GalvaRio.Network.CacheManager.CallForInstance();
            DataContainer.instance.CallForInstance();
            // The returned string is not used.
            LocalizeReader.GetString("Language_Name");
        }
        
        IEnumerator Start()
		{
            InitialSetSplashCanvas();
            yield return null;
			PreLaunchCall();
            // With no appStartTest assigned, the wait is skipped and the app starts without it.
            if (appStartTest != null)
            {
                // 判斷 VR camera 還活著嗎?
                yield return new WaitUntil(()=> appStartTest.appCanStart);
            }
            yield return null;
			if (!waited) {
                yield return new WaitForSeconds( 2.5f);
                waited = true;
            }
            yield return null;

            StartTheApp();
		}

        private void InitialSetSplashCanvas()
        {
            // The overlay is shown for non-VR, Cardboard and unlisted systems, and hidden for
            // other GoogleVR heads, Oculus and OpenVR.
            switch (VRSystemService.xrSystem) {
                case XRSystemType.NoneVR:
                    overlayCanvasGO.SetActive(true);
                    break;
                case XRSystemType.GoogleVR:
                    if (VRSystemService.xrHeadDevice != XRHeadDeviceType.Cardboard)
                    {
                        overlayCanvasGO.SetActive(false);
                    }
                    else
                    {
                        overlayCanvasGO.SetActive(true);
                    }
                    break;
                case XRSystemType.Oculus:
                case XRSystemType.OpenVR:
                    overlayCanvasGO.SetActive(false);
                    break;
                default:
                    overlayCanvasGO.SetActive(true);
                    break;
            }
        }

        private void StartTheApp()
        {
            // The prepare scene loads asynchronously; the project library scene loads
            // synchronously.
            if ( ! DataContainer.instance.enableMultiHub)
                SceneManager.LoadSceneAsync(AppConstant.SCENE_NAME_PREPARE);
            else
                SceneManager.LoadScene(AppConstant.SCENE_NAME_PROJECT_LIBRARY);
        }


    }
}
