/*
 * Holds the "attributes" part of one hotspot as Newtonsoft.Json reads it from API JSON, and turns
 * it into the runtime models for quiz, menu and settings hotspots. After the properties are
 * filled, OnDeserialized derives the millisecond start time from the seconds value.
 * ApiHotspotModel.CreateMIData calls CreateQuizHotspotData, CreateMenuDataModel or
 * CreateSettingPanelData, depending on the hotspot type. It then attaches media sources to the
 * returned objects by array index, so these methods must keep answers and elements in their input
 * order.
 */
using Newtonsoft.Json;
using PanoramaVideoDemo.MediaInteractive.Hotspot;
using PanoramaVideoDemo.UI;
using System.ComponentModel;
using System.Runtime.Serialization;
using UnityEngine;

namespace PanoramaVideoDemo.Model.ApiV3
{
    public class ApiHotspotAttributeModel
    {

        public string colorTheme { set; get; }

        public bool pauseVideo { get; set; }

        public int targetMediaId { get; set; }

        public float startTime { get; set; }
        /// <summary>
        /// Never read from JSON. It is always recomputed from startTime in OnDeserialized, so any
        /// value sent under this name is overwritten.
        /// </summary>
        [JsonIgnore]
        public int startTimeMS { get; set; }

        public string title { get; set; }
        public string content { get; set; }

        public string audioUrl { get; set; }
        public string videoUrl { get; set; }
        public string imgUrl { get; set; }

        public bool audioLoop { get; set; }

        /// <summary>
        /// With Populate, a JSON object that lacks "volume" yields 100 instead of the int default
        /// 0. An explicit value in the JSON is kept as sent.
        /// </summary>
        [DefaultValue(100)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]//DefaultValue Does Not Populate
        public int volume { get; set; }

        public int sizeValue { get; set; }

        public bool dontSpatialize { get; set; }

        public string url { get; set; }

        public int backgroundColorTransparency { get; set; }
        public string hotspotBackgroundImage { get; set; }
        public string hotspotBackgroundColor { get; set; }

        //Quiz
        public string questionBackgroundImage { get; set; }
        public string questionBackgroundColor { get; set; }
        public string questionText { get; set; }
        public int questionTextSize { get; set; }
        public int questionBoxSize { get; set; }
        public string questionTextColor { get; set; }
        public string answerBackgroundDefaultImage { get; set; }
        public string answerBackgroundActiveImage { get; set; }
        public string answerBackgroundRightImage { get; set; }
        public string answerBackgroundWrongImage { get; set; }
        public string answerBackgroundDefaultColor { get; set; }
        public string answerBackgroundActiveColor { get; set; }
        public string answerBackgroundRightColor { get; set; }
        public string answerBackgroundWrongColor { get; set; }
        public string layout { get; set; }
        public int answerTextSize { get; set; }
        public string answerTextColor { get; set; }
        public int answerBoxSize { get; set; }
        public int resolveTime { get; set; }
        public int showResultTime { get; set; }
        public bool shuffleAnswers { get; set; }
        public ApiHotspotModel_QuizAnswer[] answers { get; set; }
        public ApiHotspotModel_QuizSceneMediaLink mediaLinkRight { get; set; }
        public ApiHotspotModel_QuizSceneMediaLink mediaLinkWrong { get; set; }

        //Menu
        public ApiMenuSpotElementModel[] elements { get; set; }
        public string template { get; set; }
        public bool randomOrder { get; set; }
        public bool hideItemsAfterPlay { get; set; }
        public int maxItems { get; set; }
        public int endActionOverride { get; set; }

        //Settings
        public bool showController { get; set; }
        public bool showDownloadAll { get; set; }
        public bool showGoogleAnalytic { get; set; }
        public bool showStreaming { get; set; }
        public bool showDataPolicy { get; set; }
        public bool showCookieNotice { get; set; }
        public bool showImprint { get; set; }


        /// <summary>
        /// Newtonsoft.Json calls this after all properties have been set, so startTime already
        /// holds the parsed value here.
        /// </summary>
        [OnDeserialized]
        public void OnDeserialized(StreamingContext context)
        {
            // Converts seconds to milliseconds and truncates toward zero, e.g. 2.5 becomes 2500.
            // Fractions below one millisecond are dropped.
            startTimeMS = (int) (startTime * 1000f);
        }

        /// <summary>
        /// Copies the question text style, the answers and the answer style into a new
        /// HotspotData_Quiz. No media source ids are set here; ApiHotspotModel fills them in
        /// afterwards.
        /// </summary>
        public HotspotData_Quiz CreateQuizHotspotData()
        {
            HotspotData_Quiz data = new HotspotData_Quiz();
            data.questionText.text = questionText;
            data.questionText.textColor = GalvaRio.GalvaRioUtility.ParseHtmlString(questionTextColor) ;
            data.questionText.textFieldWidth = questionBoxSize;
            data.questionText.textSize = questionTextSize;
            data.questionText.textBackgroundColor= GalvaRio.GalvaRioUtility.ParseHtmlString(questionBackgroundColor);

            // answers must not be null, or reading Length throws. Answers are appended in input
            // order, so index i in data.answers matches answers[i], which ApiHotspotModel relies
            // on when it assigns each answer's audio.
            for (int i = 0; i < answers.Length; i++)
            {
                HotspotData_Quiz.AnswerContent answer = new HotspotData_Quiz.AnswerContent();
                answer.text = answers[i].text;
                answer.isCorrect = answers[i].correct;
                data.answers.Add(answer);
            }
            // The parse ignores case, so "vertical" and "Vertical" give the same value. A null or
            // unknown string falls back to Horizontal.
            data.layout = System.Enum.TryParse(layout, true, out UILayoutMode parsedLayout) ? parsedLayout : UILayoutMode.Horizontal;
            // resolveTime and showResultTime pass through unchanged into the millisecond fields,
            // so the API values are taken to be milliseconds.
            data.resolveTimeMs = resolveTime;
            data.showResultTimeMs = showResultTime;
            data.shuffleAnswers = shuffleAnswers;

            data.answerStyle.textColor = GalvaRio.GalvaRioUtility.ParseHtmlString(answerTextColor);
            data.answerStyle.textSize = answerTextSize;
            data.answerStyle.textFieldWidth = answerBoxSize;
            data.answerStyle.activeBackgroundColor = GalvaRio.GalvaRioUtility.ParseHtmlString(answerBackgroundActiveColor);
            data.answerStyle.textBackgroundColor = GalvaRio.GalvaRioUtility.ParseHtmlString(answerBackgroundDefaultColor);
            data.answerStyle.rightBackgroundColor = GalvaRio.GalvaRioUtility.ParseHtmlString(answerBackgroundRightColor);
            data.answerStyle.wrongBackgroundColor = GalvaRio.GalvaRioUtility.ParseHtmlString(answerBackgroundWrongColor);

            return data;
        }


        /// <summary>
        /// Converts each menu element in order and wraps the results with the menu options.
        /// elements must not be null; an empty array yields a menu with no items.
        /// </summary>
        public SceneMenuDataModel CreateMenuDataModel()
        {
            MenuElementItemDataModel[] menuElements = new MenuElementItemDataModel[this.elements.Length];
            for (int i = 0; i < menuElements.Length; i++)
            {
                menuElements[i] = this.elements[i].CreateMenuElement();
            }
            // endActionOverride arrives as an integer code, and ApiModelUtility turns it into a
            // command model before it is passed on.
            return new SceneMenuDataModel(menuElements, template, randomOrder, maxItems, hideItemsAfterPlay
                ,ApiModelUtility.ApiSceneJumpActionIntToCmdModel(endActionOverride));
        }

        /// <summary>
        /// Copies the seven settings flags one to one into the panel model. Any flag absent from
        /// the JSON stays false.
        /// </summary>
        public SettingPanelDataModel CreateSettingPanelData()
        {
            SettingPanelDataModel result = new SettingPanelDataModel();
            result.showOptionEnableController = this.showController;
            result.showOptionEnableDownloadAll = this.showDownloadAll;
            result.showOptionEnableGoogleAnalytic = this.showGoogleAnalytic;
            result.showOptionEnableStreaming = this.showStreaming;

            result.showButtonDataPolicy = this.showDataPolicy;
            result.showButtonCookieNotice = this.showCookieNotice;
            result.showButtonImprint = this.showImprint;

            return result;
        }
    }
}
