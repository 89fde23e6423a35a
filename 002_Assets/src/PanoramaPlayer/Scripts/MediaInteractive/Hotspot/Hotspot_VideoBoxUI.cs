/*
 * A hotspot that opens a video box. The video source id is resolved to a URL once, when the model
 * arrives. The box is taken from the pool or instantiated and then configured during the immediate
 * load step. The video is loaded when the hotspot is shown and unloaded when it is hidden, and
 * playback follows the opening and closing of the content.
 */
using GalvaRio;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using UnityEngine;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_VideoBoxUI : HotspotElementBase
    {
        [Header("Hotspot_VideoBoxUI")]
        [SerializeField]
        VideoBoxUIView videoBoxUIPrefab = default;
        VideoBoxUIView videoBoxUI;

        Model.VideoContentModel videoContent;
        string videoUrl;

        // =====================
        
        protected override void SetExtraHotspotData(HotspotData _model)
        {
            base.SetExtraHotspotData(_model);

            // videoContent is never null after plain parsing because the HotspotData constructor
            // creates it. Its source id is looked up here, before any load step uses videoUrl.
            videoContent = _model.videoContent;
            videoUrl = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(videoContent.videoSourceId);
        }
        
        protected override void Load_Step_Immediate()
        {
            base.Load_Step_Immediate();
            
            Load_Step_Immediate_VideoBox();
        }

        protected void Load_Step_Immediate_VideoBox()
        {
            // get video box ui from pool
            videoBoxUI = ObjectPoolSystem.RetrieveFromPooling<VideoBoxUIView>("MediaInteractive_Base_VideoBoxUI", parentContainer, Vector3.zero, true);
            // if none, create a new one
            if(videoBoxUI == null)
                videoBoxUI = Instantiate(videoBoxUIPrefab, parentContainer, false);

            videoBoxUI.ResetValue();
            videoBoxUI.transform.localPosition = Vector3.zero;
            
            // The box size comes from contentSize through the same CalculateSize that the other
            // hotspot boxes use.
            videoBoxUI.SetBoxSize(MIManager.CalculateSize(model.contentSize));
            
            switch (model.colorTheme)
            {
                case HotspotColorTheme.Light:
                    videoBoxUI.SetCloseButtonColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    videoBoxUI.SetCloseButtonColor(Color.black);
                    break;
                default:
                    break;
            }
            
            // The close button routes to OnFeatureClose, which logs the event and closes the
            // content. The button is hidden when hideCloseButton is set.
            videoBoxUI.CloseRequestEvent += OnFeatureClose;
            videoBoxUI.SetShowCloseButton(!model.hideCloseButton);
            
            if(contentSwitcher != null)
                contentSwitcher.SetContentBox(videoBoxUI.GetComponent<RectTransform>());
            
            // The URL and the spatialize flag come from SetExtraHotspotData, so that method must
            // run before this load step.
            videoBoxUI.SetVideoUrl(videoUrl);
            videoBoxUI.SetSpatialize(videoContent.audioSpatialize);
        }
        
        // ---------------------------

        protected override void SetShow_Impl(bool show)
        {
            // Before initialization, or while no box exists, this returns before the base call
            // too. Show changes then reach neither the base element nor the trigger icon.
            if(!initCalled || videoBoxUI == null)
                return;
            
            if (show)
            {
                // The video is loaded before the base call because, with autoplay, the base opens
                // the content and ActivateContent then asks the box to play.
                videoBoxUI.LoadVideo();
            }
            else
            {
                videoBoxUI.UnloadVideo();
            }
            
            base.SetShow_Impl(show);
        }

        public override void ActivateContent(bool show, bool immediate = false)
        {
            base.ActivateContent(show, immediate);
            
            // Playback starts on open and stops on close, after the base class has switched the
            // box and handled the pause state.
            videoBoxUI.SetPlayVideo(show);
        }
        
        // ---------------------------
        public override void Unload()
        {
            base.Unload();
            
            Unload_VideoBox();
        }

        protected void Unload_VideoBox()
        {
            // The box is returned under the key it was taken with, and the field is cleared.
            if(videoBoxUI != null)
            {
                videoBoxUI.ResetValue();
                ObjectPoolSystem.AddToPooling("MediaInteractive_Base_VideoBoxUI", videoBoxUI.gameObject);
                videoBoxUI = null;
            }
        }
    }
}
