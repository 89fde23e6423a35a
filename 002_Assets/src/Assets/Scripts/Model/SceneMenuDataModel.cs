namespace PanoramaVideoDemo.Model
{
    using System;
    using UnityEngine;

    [Serializable]
    public class SceneMenuDataModel
    {
        public SceneMenuDataModel() : this(null, false, 0)
        {
        }

        /// <summary>
        /// Converter will use this overloaded constructor and template will always be MenuTemplate.default
        /// </summary>
        /// <param name="newMenuArray"></param>
        /// <param name="isRandom"></param>
        /// <param name="maxCount"></param>
        /// <param name="_endSceneCommandOverride"></param>
        public SceneMenuDataModel(int[] newMenuArray, bool isRandom, int maxCount, bool _hideWhenWatched = false, SceneCommandModel _endSceneCommandOverride = null)
        {
            template = MenuTemplate.@default;
            if (newMenuArray != null) menuArray = newMenuArray;
            else menuArray = new int[0];
            richMenuArray = new MenuElementItemDataModel[0];
            isMenuRandom = isRandom;
            menuMaxEntry = maxCount;
            menuHideWatched = _hideWhenWatched;

            if (_endSceneCommandOverride != null)
                this.endSceneCommandOverride = _endSceneCommandOverride;
        }

        /// <summary>
        /// Converter will use this overloaded constructor and template should be specified, otherwise set as MenuTemplate.default
        /// </summary>
        /// <param name="newMenuArray"></param>
        /// <param name="templateStr"></param>
        /// <param name="isRandom"></param>
        /// <param name="maxCount"></param>
        /// <param name="_hideWhenWatched"></param>
        /// <param name="_endSceneCommandOverride"></param>
        public SceneMenuDataModel(MenuElementItemDataModel[] newMenuArray, string templateStr, bool isRandom, int maxCount, bool _hideWhenWatched, SceneCommandModel _endSceneCommandOverride = null)
        {
            richMenuArray = newMenuArray;
            menuArray = new int[0];
            template = AppUtility.ParseStringToEnum<MenuTemplate>(templateStr, MenuTemplate.@default);
            isMenuRandom = isRandom;
            menuMaxEntry = maxCount;
            menuHideWatched = _hideWhenWatched;

            if (_endSceneCommandOverride != null)
                this.endSceneCommandOverride = _endSceneCommandOverride;
        }

        // Menu: references to target scene id
        public MenuTemplate template { get; set; }
        public int[] menuArray { get; set; }
        public MenuElementItemDataModel[] richMenuArray { get; set; }
        public int menuMaxEntry { get; set; }
        public bool isMenuRandom { get; set; }
        public SceneCommandModel endSceneCommandOverride { get; set; }

        /// <summary>
        /// true: In menu image, hide watched scene
        /// false: In menu iamge, show all scene regardless of whether the scene is watched once already.
        /// </summary>
        public bool menuHideWatched { get; set; }
    }

    [Serializable]
    public class MenuElementItemDataModel
    {
        public MenuElementItemDataModel() : this(0, string.Empty)
        {
        }

        public MenuElementItemDataModel(int targetSceneId, string menuTitle)
        {
            this.targetSceneEntry = new TargetSceneEntryModel();
            this.targetSceneEntry.targetSceneId = targetSceneId;
            this.title = menuTitle;
        }

        public TargetSceneEntryModel targetSceneEntry { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public int coverImageMediaId { get; set; }

        public override string ToString()
        {
            return targetSceneEntry.targetSceneId.ToString();
        }
    }
}
