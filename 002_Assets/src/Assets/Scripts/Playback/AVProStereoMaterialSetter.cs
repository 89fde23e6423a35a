/*
 * Sets up a renderer's material to show stereo video through the AVPro Helper, and keeps that
 * material in step with the active camera. SetupStereo picks the packing, applies eye mode and
 * packing to the material, then either starts a one-time test or applies the stored vertical-flip
 * result. The test plays a separate media player and records whether its texture needs flipping.
 * The test flags, flip result and shader property ids are static, so every instance shares them.
 * LateUpdate then pushes the camera position and view matrix to the material each frame.
 */
using GalvaRio;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using RenderHeads.Media.AVProVideo;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.Playback
{
    public class AVProStereoMaterialSetter : MonoBehaviour
    {
        [SerializeField] private Renderer stereoMeshRenderer;
        [SerializeField] private MediaPlayer testMediaPlayer;
        [SerializeField] private StereoEye forceEyeMode;

        /// <summary>
        /// Cached shader property ids, looked up in SetupStereo; 0 means not yet resolved.
        /// </summary>
        private static int _cameraPositionId = 0;
        private static int _viewMatrixId = 0;

        private StereoPacking targetPacking;

        /// <summary>
        /// Once this is true, later SetupStereo calls skip the test and apply the stored flipY
        /// directly.
        /// </summary>
        private static bool flipTextureTested = false;
        private static bool flipY = false;
        public void SetMeshRenderer(Renderer newRenderer)
        {
            stereoMeshRenderer = newRenderer;
        }

        public void SetupStereo(SceneStereoType stereoType)
        {
            // Without VR the test is marked done, and FlipTopDown returns false anyway, so no flip
            // is applied.
            if (VRSystemService.xrSystem == XRSystemType.NoneVR)
            {
                flipTextureTested = true;
            }
            // Any stereo type other than leftRight falls back to TopBottom.
            targetPacking = StereoPacking.TopBottom;
            if (stereoType == SceneStereoType.leftRight)
            {
                targetPacking = StereoPacking.LeftRight;
            }
            if (_cameraPositionId == 0)
            {
                _cameraPositionId = Shader.PropertyToID("_cameraPosition");
            }
            if (_viewMatrixId == 0)
            {
                _viewMatrixId = Shader.PropertyToID("_ViewMatrix");
            }
            if (stereoMeshRenderer != null)
            {
                Helper.SetupStereoEyeModeMaterial(stereoMeshRenderer.material, forceEyeMode);
                Helper.SetupStereoMaterial(stereoMeshRenderer.material, targetPacking, false);

            }
            else
            {
                Debug.LogError("AVProStereoMaterialSetter.SetupStereo(): stereoMeshRenderer is null");
            }
            // Runs after the material setup, so a flip re-applies packing on top of it.
            if (!flipTextureTested)
            {
                StartCoroutine(TestTextureFlip());
            }
            else
            {
                SetTextureFlip();
            }
        }

        private bool FlipTopDown()
        {
            if (VRSystemService.xrSystem == XRSystemType.NoneVR)
            {
                return false;
            }
            return flipY;
        }

        IEnumerator TestTextureFlip()
        {
            Debug.Log("AVProStereoMaterialSetter.TestTextureFlip() start");
            testMediaPlayer.Play();
            // Two frames pass before the first poll of the test player.
            yield return null;
            yield return null;
            // Polls every frame until the test clip ends; each change in RequiresVerticalFlip
            // re-applies the flip, so the last value seen wins.
            while (!testMediaPlayer.Control.IsFinished())
            {
                if (flipY != testMediaPlayer.TextureProducer.RequiresVerticalFlip())
                {
                    flipY = testMediaPlayer.TextureProducer.RequiresVerticalFlip();
                    SetTextureFlip();
                    Debug.Log("AVProStereoMaterialSetter.TestTextureFlip() flip changed to " + flipY);
                    flipTextureTested = true;
                }
                yield return null;
            }
            Debug.Log("AVProStereoMaterialSetter.TestTextureFlip() test finished, result=" + flipY);
            flipTextureTested = true;
        }

        private void SetTextureFlip()
        {
            // Only top-bottom packing that needs a flip is changed; left-right or unflipped
            // materials stay as set.
            if (targetPacking == StereoPacking.TopBottom && FlipTopDown())
            {
                if (stereoMeshRenderer != null)
                {
                    // Off Apple platforms the texture offset moves by one unit on V, Vector2.up
                    // being (0, 1); Apple platforms only redo the packing setup.
                    if (!PlatformSpec.IsApple())
                    {
                        stereoMeshRenderer.material.mainTextureOffset = Vector2.up;
                    }
                    Helper.SetupStereoMaterial(stereoMeshRenderer.material, targetPacking, false);
                }
                else
                {
                    Debug.LogError("AVProStereoMaterialSetter.SetTextureFlip(): stereoMeshRenderer is null");
                }
            }
        }

        private void SetupMaterial(Material m, Camera camera)
        {
            m.SetVector(_cameraPositionId, camera.transform.position);
            m.SetMatrix(_viewMatrixId, camera.worldToCameraMatrix.transpose);
        }

        /// <summary>
        /// Runs after all Update calls, so the material gets the camera's final position for the
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            if (stereoMeshRenderer != null)
            {
                SetupMaterial(stereoMeshRenderer.material, UserRigManager.GetActiveCamera());
            }
        }
    }
}
