/*
 * Specializes the base switch animation for a controller render model, overriding its default
 * status and its per-value update step.
 */
using PanoramaVideoDemo.Service;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo.InputSystem.SteamVRInput
{
    public class SteamVRControllerOnOffAnim : GalvaRio.ExComponent.SimpleSwitchAnimationBase
    {
        [SerializeField] private GameObject renderModelGO;

        /// <summary>
        /// Returning true makes the default switch status on.
        /// </summary>
        protected override bool defaultStatus => true;

        protected override void UpdateValue(float value)
        {
            
        }
    }
}
