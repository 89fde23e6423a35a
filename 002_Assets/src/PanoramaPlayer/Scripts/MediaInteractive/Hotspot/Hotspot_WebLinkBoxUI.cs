/*
 * A hotspot that opens a box with a web link. It sets up a pooled box from the model's size, theme
 * and URL. While the box is open it turns on the media mesh overlay. It logs a "Visit" event when
 * the link is opened, and every event it logs has the URL appended to the label.
 */
using GalvaRio;
using PanoramaVideoDemo.Analytics;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaMesh;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_WebLinkBoxUI : HotspotElementBase
    {
        [Header("Hotspot_WebLinkBoxUI")]
        [SerializeField]
        WeblinkBoxUIView weblinkBoxUIPrefab = default;
        WeblinkBoxUIView weblinkBoxUI;

        // =====================
        
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            
            Load_Step_Immediate_WeblinkBox();
        }

        protected void Load_Step_Immediate_WeblinkBox()
        {
            // get webbox ui from pool
            weblinkBoxUI = ObjectPoolSystem.RetrieveFromPooling<WeblinkBoxUIView>("MediaInteractive_Base_WeblinkBoxUI", parentContainer, Vector3.zero, true);
            // if none, create a new one
            if(weblinkBoxUI == null)
                weblinkBoxUI = Instantiate(weblinkBoxUIPrefab, parentContainer, false);

            weblinkBoxUI.ResetValue();
            weblinkBoxUI.transform.localPosition = Vector3.zero;
			
            // The box size is derived from contentSize in the same way as for the other hotspot
            // boxes.
            weblinkBoxUI.SetBoxSize(MIManager.CalculateSize(model.contentSize));
            
            switch (model.colorTheme)
            {
                case HotspotColorTheme.Light:
                    weblinkBoxUI.SetCloseButtonColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    weblinkBoxUI.SetCloseButtonColor(Color.black);
                    break;
                default:
                    break;
            }

            // The close button routes to OnFeatureClose, which logs "Deactivate" and closes the
            // box. The button is hidden when hideCloseButton is set.
            weblinkBoxUI.CloseRequestEvent += OnFeatureClose;
            weblinkBoxUI.SetShowCloseButton(!model.hideCloseButton);
            
            if(contentSwitcher != null)
                contentSwitcher.SetContentBox(weblinkBoxUI.GetComponent<RectTransform>());
            
            weblinkBoxUI.SetUrl(model.webUrl);
            // Opening the link raises OnWeblinkOpenedEvent, which WeblinkOpened turns into a
            // "Visit" analytics event.
            weblinkBoxUI.OnWeblinkOpenedEvent += WeblinkOpened;
        }
        
        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);
            
            // The overlay state follows the open state of the content. The call is skipped when no
            // MediaMeshController instance exists.
            if(MediaMeshController.instance != null)
                MediaMeshController.instance.SetOverlayOpen(show);
        }
        
        void WeblinkOpened()
        {
            FireAnalyticEvent("Visit");
        }

        // ---------------------------
        public override void Unload()
        {
            base.Unload();
            
            Unload_WeblinkBox();
        }

        protected void Unload_WeblinkBox()
        {
            if(weblinkBoxUI != null)
            {
                weblinkBoxUI.ResetValue();
                // The box is returned under the key it was taken with, and the field is cleared to
                // prevent a double return.
                ObjectPoolSystem.AddToPooling("MediaInteractive_Base_WeblinkBoxUI", weblinkBoxUI.gameObject);
                weblinkBoxUI = null;
            }
        }
        
        // -------------------------------------------
        
        protected override void FireAnalyticEvent(string action, int value = 0)
        {
            // The label and URL are joined with a space, so the label "Info" with an empty webUrl
            // is logged as "Info " with a trailing space. Unlike the base version, this one reads
            // model without checking for null.
            AppAnalytic.LogMediaInteractive(model.type.ToString(), action, $"{model.label} {model.webUrl}", value);
        }
    }
}
