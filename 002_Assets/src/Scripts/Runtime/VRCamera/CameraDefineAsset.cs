/*
 * ScriptableObject asset, made from the Player360/CameraAsset menu, that picks the camera rig
 * prefab to spawn for a head device type.
 */
using UnityEngine;

namespace PanoramaVideoDemo.VRCamera
{
    [CreateAssetMenu(fileName = "DefaultCameraAsset", menuName = "Player360/CameraAsset")]
    public class CameraDefineAsset : ScriptableObject
    {
        [SerializeField]
        private CameraContainer cardboardCameraPrefab;

        [SerializeField]
        private CameraContainer unityCameraPrefab;

        [SerializeField]
        private CameraContainer noVRCameraPrefab;


        public CameraContainer GetCameraContainerPrefab(XRHeadDeviceType headType)
        {
            switch (headType)
            {
                case XRHeadDeviceType.Cardboard:
                    return cardboardCameraPrefab;
                case XRHeadDeviceType.None:
                    return noVRCameraPrefab;
                // Any device type other than Cardboard or None, GearVR included, falls back to the
                // Unity camera prefab.
                default:
                    return unityCameraPrefab;
            }
        }
    }
}
