using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using PanoramaVideoDemo.Service;
using GalvaRio;

namespace PanoramaVideoDemo.Model
{
    [Serializable]
    public class SceneDataModel : SavableData<SceneDataModel>
    {
        public SceneDataModel()
        {
            this.linkedScenes = new HashSet<int>();
            this.requiredResources = new HashSet<int>();
        }

        /// <summary>
        /// Contains only basic configuration.
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_current"></param>
        public SceneDataModel(int _id, bool _current) : this()
        {
            this.id = _id;
            this.current = _current;
        }

        /// <summary>
        /// Additional Control values (linkedScene, menu, eventConfig) added.
        /// Otherwise empty.
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_name"></param>
        /// <param name="_desc"></param>
        /// <param name="_mediaType"></param>
        /// <param name="_viewType"></param>
        /// <param name="_stereoType"></param>
        public SceneDataModel(int _id, string _name, string _desc, MediaSourceType _mediaType, SceneViewType _viewType, SceneStereoType _stereoType = SceneStereoType.none ) : this()
        {
            this.id = _id;
            this.name = _name;
            this.desc = _desc;
            this.mediaType = _mediaType;
            this.viewType = _viewType;
            this.stereoType = _stereoType;
        }

        #region Scene Management

        [JsonProperty()]
        public long version { get; set; }
        [JsonProperty()]
        public bool current { get; set; }
        [JsonProperty()]
        public bool userDownloaded { get; set; }
        /// <summary>
        /// Changed only through AddWatchedCount and ClearWatchedCount, or when the data is read
        /// back from JSON.
        /// </summary>
        [JsonProperty()]
        public int watchCount { get; private set; }

        // number set
        [JsonProperty()]
        public int id { get; private set; } // shouldn't duplicated per each scene. 000~999

        [JsonProperty()]
        public string name { get; private set; } // lure user
        [JsonProperty()]
        public string desc { get; private set; } // lure user. detailed explanation

        [JsonProperty()]
        [JsonConverter(typeof(StringEnumConverter))]
        public MediaSourceType mediaType { get; private set; } // switch audio and video players
        [JsonProperty()]
        [JsonConverter(typeof(StringEnumConverter))]
        public SceneViewType viewType { get; private set; } // switch image or fisheye/none options
        [JsonProperty()]
        [JsonConverter(typeof(StringEnumConverter))]
        public SceneStereoType stereoType { get; private set; } // switch image or fisheye/none options

        // --- Automatic Version Control
        /// <summary>
        /// I decided not to host this data on server. To allow unstable scene and not effect native ones, just save user data to local device.
        /// If userDownloaded = false, simplify the additional data set.
        /// Only use collected data while "Current" is on status.
        /// These additional option is mainly designed to be controlled by runtime!
        /// </summary>

        [JsonProperty()]
        public HashSet<int> linkedScenes { get; private set; } // show with green circle
        [JsonProperty()]
        public HashSet<int> requiredResources { get; private set; } // load all requiredResource. live while the scene is loaded.

        // user downloaded file size -- should not be relative download percentage. The older information would convert into "0".
        [JsonProperty()]
        public float fullSize { get; private set; }
        /// <summary>
        /// Has a public setter, unlike fullSize, so it can be updated repeatedly while downloading.
        /// </summary>
        [JsonProperty()]
        public float notDownloadedSize { get; set; }

        #endregion

        #region Media Items Dependent to scenes

        [JsonProperty()]
        public int mediaSourceId { get; set; }
        [JsonProperty()]
        public int mediaAudioSourceId { get; set; }
        [JsonProperty()]
        public int thumbSourceId { get; set; }

        [JsonProperty()]
        public SceneMenuDataModel menuData { get; private set; }

        // the "Item" can be each object which being interacted
        [JsonProperty()]
        public MediaInteractionDataModel[] mediaInteractions { get; set; }

        [JsonProperty()]
        public SceneCommandModel[] commandWithUI { get; set; }

        [JsonProperty()]
        public SceneCommandModel startSceneCommand { get; private set; }

        [JsonProperty()]
        public SceneCommandModel endSceneCommand { get; private set; }

        [JsonProperty()]
        public bool loop { get; set; }

        #endregion

        #region SavableData Implementation

        /// <summary>
        /// The file name is built from both id and current, so the current and non-current copies
        /// of one scene live in separate files. Two scenes with the same id would overwrite each
        /// other's files.
        /// </summary>
        public override string filePath
        {
            get
            {
                string filename = string.Format(AppConstant.FILE_NAME_SCENEDATA_UNFORMAT, id, current);
                return GalvaRioUtility.PathCombiner(new string[] { UnityEngine.Application.persistentDataPath, AppConstant.FOLDER_NAME_SCENEDATA, filename });
            }
        }

        public override string ToString()
        {
            return $"id={id}, name={name}, version={version}, current={current}, userDownloaded={userDownloaded}";
        }

        #endregion

        #region Utility

        /// <summary>
        /// Replaces the whole menu data, including any end command override set earlier.
        /// </summary>
        public void SetMenu(int[] newMenuArray, bool isRandom, int maxCount, bool _hideWhenWatched = false, SceneCommandModel _endSceneCommandOverride = null)
        {
            this.menuData = new SceneMenuDataModel(newMenuArray, isRandom, maxCount, _hideWhenWatched, _endSceneCommandOverride);
        }

        /// <summary>
        /// Don't forget to set linked scenes
        /// </summary>
        /// <param name="_endSceneCommand"></param>
        /// <param name="_startSceneCommand"></param>
        public void SetStartEndCommand(SceneCommandModel _endSceneCommand = null, SceneCommandModel _startSceneCommand = null)
        {
            // A null argument keeps the command already set. The none command is used only when
            // nothing was ever set.
            if (_startSceneCommand != null)
                startSceneCommand = _startSceneCommand;
            else if (startSceneCommand == null)
                startSceneCommand = new SceneCommandModel(CommandType.none);

            // If end command is not set, set default based on current scene's link
            if (_endSceneCommand != null)
                endSceneCommand = _endSceneCommand;
            else if (endSceneCommand == null)
                endSceneCommand = new SceneCommandModel(CommandType.none);

            // Validating & modifying scene referencing
            if (endSceneCommand.type == CommandType.forward || endSceneCommand.type == CommandType.back ||
                endSceneCommand.type == CommandType.previous || endSceneCommand.type == CommandType.home)
            {
                // For these command types parameters.targetSceneEntry must be non-null, otherwise
                // this throws. Example with id 12: a target of 12 becomes a none command with loop
                // on. A target of 15 turns loop off. A target of 0 leaves both the command and
                // loop unchanged.
                if (this.id == endSceneCommand.parameters.targetSceneEntry.targetSceneId)
                {
                    // Command scene cannot have self reference, unless it's going to be loop back to the origin scene
                    endSceneCommand = new SceneCommandModel(CommandType.none);
                    loop = true;
                }
                else if (endSceneCommand.parameters.targetSceneEntry.targetSceneId != 0)
                {
                    // intentionally set scene, self not referencing.
                    // so end and goto new scene.
                    // ignore other static configs.
                    this.loop = false;
                }
            }
        }

        /// <summary>
        /// A null menu, a null array and an empty array all count as no menu.
        /// </summary>
        public bool HasMenu()
        {
            if (this.menuData == null || this.menuData.menuArray == null || this.menuData.menuArray.Length == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Only the first positive size is kept. Zero and negative values are ignored, and later
        /// values never replace a size that is already set. Example: 0 is ignored, then 120 is
        /// stored, then 80 is ignored and fullSize stays 120.
        /// </summary>
        public void SetFullSize(float newSize)
        {
            if (newSize <= 0.0f)
            {
                return;
            }
            if (this.fullSize > 0f)
            {
                return;
            }

            this.fullSize = newSize;
        }

        /// <summary>
        /// Nothing in this class limits the count; it grows until ClearWatchedCount resets it to 0.
        /// </summary>
        public void AddWatchedCount()
        {
            this.watchCount++;
        }

        public void ClearWatchedCount()
        {
            this.watchCount = 0;
        }

        #endregion
    }
}
