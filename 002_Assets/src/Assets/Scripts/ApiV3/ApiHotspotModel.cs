/*
 * Builds the runtime MediaInteractionDataModel for one API hotspot from its type, marker and
 * attributes, and collects every media file the interaction needs into requiredResources.
 * CreateMIData first decides whether the item is a plain image marker or a hotspot, sets position,
 * size and time window from the marker, then fills miAdditionalData under fixed string keys. For
 * hotspots it builds the shared HotspotData through CreateHotspotData and adds the menu, quiz or
 * settings models made by ApiHotspotAttributeModel, linking each media file to its model through
 * the MediaSourceData id.
 */
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.MediaInteractive.SimpleMarker;
using System.Collections.Generic;
using UnityEngine;

namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiHotspotModel
    {
        public string type { get; set; }
        public bool valid { get; set; }

        public ApiHotspotAttributeModel attributes { get; set; }
        public ApiHotspotMarkerModel marker { get; set; }

        /// <summary>
        /// Null until CreateMIData runs, and replaced by a new list on every call.
        /// </summary>
        [JsonIgnore]
        public List<MediaSourceData> requiredResources { get; private set; }

        public MediaInteractionDataModel CreateMIData()
        {
            string typeString;//transform the type of marker "box" to box-image if "attributes.imgUrl" is null or empty
            // A missing attributes block always gives a plain marker image. type is only read when
            // attributes is present, so it must then be non-null.
            if (attributes == null || (type.Equals(HotspotType.imageBox.ToString()) && string.IsNullOrEmpty(attributes.imgUrl)))
            {
                typeString = SimpleMarkerType.markerImage.ToString();
            }
            else
            {
                typeString = type;
            }

            // marker must be non-null from here on. The icon size is used for both x and y with z
            // set to 0, so markers are square.
            MediaInteractionDataModel mi = new MediaInteractionDataModel(typeString);
            //physical inf
            mi.SetPhysicData(new Vector2(marker.posLon, marker.posLat), new Vector3(marker.iconSize, marker.iconSize, 0f), marker.posDis);

            //temporal inf
            mi.CreateTimeData(marker.startTimeMS, marker.endTimeMS);

            //---------------need media inf
            requiredResources = new List<MediaSourceData>();
            // The marker icon is always the first entry in requiredResources, in both branches.
            MediaSourceData markerIconMediaData = new MediaSourceData(MediaSourceType.image, marker.icon);

            requiredResources.Add(markerIconMediaData);
            //common settings
            if (typeString.Equals(SimpleMarkerType.markerImage.ToString()))//marker image
            {
                // The marker image refers to its icon by MediaSourceData id rather than by URL.
                mi.miAdditionalData.Add("showImage", markerIconMediaData.id);
                mi.miAdditionalData.Add("showText", marker.label);

                MarkerImage.LabelShowType showType = MarkerImage.LabelShowType.notShow;
                // Exact, case-sensitive match. Only "show" and "onHover" are recognised; any other
                // value, including null, leaves notShow.
                switch (marker.labelShow)
                {
                    case ("show"):
                        showType = MarkerImage.LabelShowType.show;
                        break;
                    case ("onHover"):
                        showType = MarkerImage.LabelShowType.onHover;
                        break;
                    default:
                        break;
                }
                mi.miAdditionalData.Add("showText_Condition", showType);
            }
            else//hotspot
            {
                // attributes is non-null on this path, because a null block was routed to the
                // marker image branch above.
                HotspotData hotspotData = CreateHotspotData();
                hotspotData.markerIconSourceId = markerIconMediaData.id;

                //data inf
                if (typeString.Equals(HotspotType.videoBox.ToString()))
                {
                    MediaSourceData videoData = new MediaSourceData(MediaSourceType.video, attributes.videoUrl);
                    hotspotData.videoContent.videoSourceId = videoData.id;
                    requiredResources.Add(videoData);
                }
                else
                {
                    // Every non-video hotspot, including menu, quiz and settings, registers one
                    // image source and one audio source, even when the URL is empty.
                    MediaSourceData imgData = new MediaSourceData(MediaSourceType.image, attributes.imgUrl);
                    MediaSourceData audioData = new MediaSourceData(MediaSourceType.audio, attributes.audioUrl);
                    hotspotData.imgSourceId = imgData.id;
                    hotspotData.audioContent.audioSourceId = audioData.id;
                    requiredResources.Add(imgData);
                    requiredResources.Add(audioData);
                }

                mi.miAdditionalData.Add("HotspotModel", hotspotData);

                //HotspotModel_Menu
                if (typeString.Equals(HotspotType.menu.ToString()))
                {
                    // Menu elements and covers are matched by index: the i-th cover image becomes
                    // the cover of richMenuArray[i].
                    SceneMenuDataModel menu = attributes.CreateMenuDataModel();
                    for (int i = 0; i < attributes.elements.Length; i++)
                    {
                        MediaSourceData menu_coverUrlData = new MediaSourceData(MediaSourceType.image, attributes.elements[i].coverUrl);
                        requiredResources.Add(menu_coverUrlData);
                        menu.richMenuArray[i].coverImageMediaId = menu_coverUrlData.id;
                    }
                    mi.miAdditionalData.Add("MenuModel", menu);
                }

                //HotspotModel_Quiz
                if (typeString.Equals(HotspotType.quiz.ToString()))
                {
                    HotspotData_Quiz quizData = attributes.CreateQuizHotspotData();
                    // Relies on CreateQuizHotspotData adding answers in the same order, so
                    // quizData.answers[i] belongs to attributes.answers[i]. Example: a quiz with
                    // three answers ends with eleven resources: the icon, the image, the audio,
                    // three answer audios and five background images.
                    for (int i = 0; i < attributes.answers.Length; i++)
                    {
                        MediaSourceData quiz_answerData = new MediaSourceData(MediaSourceType.audio, attributes.answers[i].audioUrl);
                        quizData.answers[i].audioSourceId = quiz_answerData.id;

                        requiredResources.Add(quiz_answerData);
                    }
                    // The question background and each of the four answer backgrounds get their
                    // own image source, in this order.
                    MediaSourceData quiz_questionBackgroundData = new MediaSourceData(MediaSourceType.image, attributes.questionBackgroundImage);
                    quizData.questionImageSourceId = quiz_questionBackgroundData.id;
                    requiredResources.Add(quiz_questionBackgroundData);
                    MediaSourceData quiz_answerBackgroundDefaultData = new MediaSourceData(MediaSourceType.image, attributes.answerBackgroundDefaultImage);
                    quizData.answerStyle.defaultImageSourceId = quiz_answerBackgroundDefaultData.id;
                    requiredResources.Add(quiz_answerBackgroundDefaultData);
                    MediaSourceData quiz_answerBackgroundActiveData = new MediaSourceData(MediaSourceType.image, attributes.answerBackgroundActiveImage);
                    quizData.answerStyle.activeImageSourceId = quiz_answerBackgroundActiveData.id;
                    requiredResources.Add(quiz_answerBackgroundActiveData);
                    MediaSourceData quiz_answerBackgroundRightData = new MediaSourceData(MediaSourceType.image, attributes.answerBackgroundRightImage);
                    quizData.answerStyle.rightImageSourceId = quiz_answerBackgroundRightData.id;
                    requiredResources.Add(quiz_answerBackgroundRightData);
                    MediaSourceData quiz_answerBackgroundWrongData = new MediaSourceData(MediaSourceType.image, attributes.answerBackgroundWrongImage);
                    quizData.answerStyle.wrongImageSourceId = quiz_answerBackgroundWrongData.id;
                    requiredResources.Add(quiz_answerBackgroundWrongData);

                    mi.miAdditionalData.Add("HotspotQuizModel", quizData);
                }

                //HotspotModel_Settings
                if (typeString.Equals(HotspotType.settings.ToString()))
                {
                    // Settings add no media beyond the icon, image and audio already registered
                    // above.
                    SettingPanelDataModel settings = attributes.CreateSettingPanelData();
                    mi.miAdditionalData.Add("SettingModel", settings);
                }
            }

            return mi;
        }
        
        /// <summary>
        /// Collects the fields shared by every hotspot type. Callers must ensure that marker and
        /// attributes are non-null.
        /// </summary>
        private HotspotData CreateHotspotData()
        {
            HotspotData data = new HotspotData();
            // imageBox is passed as the fallback when the type string is parsed.
            data.type = AppUtility.ParseStringToEnum(this.type, HotspotType.imageBox);
            data.label = this.marker.label;
            data.labelShow = AppUtility.ParseStringToEnum(this.marker.labelShow, HotspotLabelShowType.notShow);
            data.markerTrigger = this.marker.triggerType;
            data.autoplay = marker.autoplay;
            data.hideCloseButton = marker.hideCloseBtn;

            data.webUrl = attributes.url;
            // A colour theme set on the attributes takes precedence. Only when it is null or empty
            // is the marker's theme used, and Light is the fallback in both cases.
            if (!string.IsNullOrEmpty(attributes.colorTheme))
            {
                data.colorTheme = AppUtility.ParseStringToEnum(this.attributes.colorTheme, HotspotColorTheme.Light);//default light/white
            }
            else
            {
                data.colorTheme = AppUtility.ParseStringToEnum(this.marker.colorTheme, HotspotColorTheme.Light);//default light/white
            }

            data.sceneEntry.targetSceneId = this.attributes.targetMediaId;
            // Already in milliseconds, computed by ApiHotspotAttributeModel.OnDeserialized.
            data.sceneEntry.targetSceneStartTimeMs = this.attributes.startTimeMS;

            data.textTitle = this.attributes.title;
            data.textContent = this.attributes.content;

            data.audioContent.audioLoop = this.attributes.audioLoop;
            data.audioContent.audioVolumePercent = this.attributes.volume;
            // The API sends an opt-out flag, so it is inverted here. The one flag drives spatial
            // sound for both audio and video content.
            data.audioContent.audioSpatialize = !this.attributes.dontSpatialize;
            data.videoContent.audioSpatialize = !this.attributes.dontSpatialize;

            data.contentSize = this.attributes.sizeValue;
            data.pauseVideo = attributes.pauseVideo;
            return data;
        }
    }
}
