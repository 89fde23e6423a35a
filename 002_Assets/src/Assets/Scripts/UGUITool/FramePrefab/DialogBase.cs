using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using GalvaRio.ExComponent;
using System.Collections.Generic;

namespace PanoramaVideoDemo.UI
{
    /// <summary>
    /// Dialog base.
    /// </summary>
    public class DialogBase : MonoBehaviour
    {


        /// <summary>
        /// The on off animation component.
        /// </summary>
        [SerializeField]
        protected SimpleSwitchAnimationBase onOffAnim;
        /// <summary>
        /// Creates the dialog.
        /// </summary>
        /// <returns>The dialog.</returns>
        /// <param name="parent">Parent.</param>
        public DialogBase CreateDialog(Transform parent)
        {
            var newDialog = Instantiate<DialogBase>(this, parent, false);
            newDialog.transform.localPosition = Vector3.zero;
            return newDialog;
        }
        /// <summary>
        /// Raises the aw event.
        /// By default, do nothing. Override for animation initialization if need.
        /// </summary>
        protected virtual void Awake()
        {
        }

        /// <summary>
        /// Default method on start.
        /// </summary>
        protected virtual void Start()
        {
            onOffAnim.Switch(true, false);
        }

        /// <summary>
        /// Closes this instance.
        /// </summary>
        protected void CloseDialog()
        {
            StartCoroutine(CloseDialog_Coroutine());
        }



        /// <summary>
        /// Close the dialog coroutine.
        /// wait until the animation finished then close it.
        /// </summary>
        protected IEnumerator CloseDialog_Coroutine()
        {
            onOffAnim.Switch(false, false);
            while (onOffAnim.isDoingAnim)
                yield return null;
            Destroy(gameObject);
        }

        /// <summary>
        /// Sets the hide.
        /// </summary>
        /// <param name="hide">If set to <c>true</c> hide.</param>
        public void SetHide(bool hide)
        {
            onOffAnim.Switch(!hide, false);
        }
    }
}
