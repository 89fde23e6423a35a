/*
 * Fades a black overlay by feeding the switch animation's value through Mapping into its alpha,
 * and enables a blocking collider only while switched on.
 */
using GalvaRio.ExComponent;
using GalvaRio;
using UnityEngine;
namespace PanoramaVideoDemo.MediaMesh
{
    public class OverlaySphereOnOffAnim : SimpleSwitchAnimationBase
    {
        [SerializeField] private MeshRenderer overlayRenderer = null;
        [SerializeField] private Collider blockCollider = null;
        [SerializeField, Range(0, 1)] private float overlayMaxAlpha = 0.85f;

        protected override float thresholdStatusOn { get { return 0; } }
        protected override float thresholdStatusOff { get { return 0; } }
        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);
            if (blockCollider != null) { blockCollider.enabled = status; }
        }
        protected override void UpdateValue(float value)
        {
            // The RGB stays black; only alpha follows the animation, mapped with the ranges 0–1
            // and 0–overlayMaxAlpha.
            overlayRenderer.material.color = new Color(0, 0, 0, value.Mapping(0, 1, 0, overlayMaxAlpha));
        }
    }
}
