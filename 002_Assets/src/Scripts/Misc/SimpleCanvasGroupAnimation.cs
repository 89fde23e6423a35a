/*
 * Fades a CanvasGroup by writing the value animated by SimpleSwitchAnimationBase into its alpha,
 * at the speed supplied through valueSpeed. It can also switch interactable on and off with the
 * switch state.
 */
using GalvaRio.ExComponent;
using UnityEngine;

namespace PanoramaVideoDemo
{
    [RequireComponent(typeof(CanvasGroup))]
    public class SimpleCanvasGroupAnimation : SimpleSwitchAnimationBase
    {
        [SerializeField, Range(1f, 15f)] private float animValueSpeed = 6f;
        [SerializeField] private bool switchInteractable;
        private CanvasGroup canvasGroup;
        protected override float valueSpeed { get { return animValueSpeed; } }

        protected override void Awake()
        {
            base.Awake();
            // The CanvasGroup is fetched after base.Awake, and RequireComponent guarantees that
            // one exists.
            canvasGroup = GetComponent<CanvasGroup>();
        }

        protected override void UpdateValue(float value)
        {
            canvasGroup.alpha = value;
        }

        protected override void SetOnOffStatus(bool status)
        {
            base.SetOnOffStatus(status);
            // Only interactable follows the status; blocksRaycasts is left as it is.
            if (switchInteractable)
            {
                canvasGroup.interactable = status;
            }
        }
    }
}
