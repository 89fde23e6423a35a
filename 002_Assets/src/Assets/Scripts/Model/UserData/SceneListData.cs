/*
 * Persisted scene list for one hub, saved under the scene data folder of
 * Application.persistentDataPath. It holds a start scene id and a list of scene ids, and each has
 * a "new" counterpart.
 */
using  System.Collections.Generic;
using  UnityEngine;
using  GalvaRio;

namespace PanoramaVideoDemo.Model.UserData
{
    public class SceneListData : SavableData<SceneListData>
    {
        #region save path

        public override string filePath
        {
            get
            {
                // A null or empty hubName maps to the shared default file name. Otherwise the hub
                // name is formatted into the file name template, so each hub gets its own file.
                if (string.IsNullOrEmpty(hubName))
                {
                    return GalvaRioUtility.PathCombiner(
                            Application.persistentDataPath,
                            AppConstant.FOLDER_NAME_SCENEDATA,
                            AppConstant.FILE_NAME_SCENELIST);
                }
                else
                {
                    return GalvaRioUtility.PathCombiner(
                            Application.persistentDataPath,
                            AppConstant.FOLDER_NAME_SCENEDATA,
                            string.Format(AppConstant.FILE_NAME_SCENELIST_WITH_HUBNAME, hubName));
                }
            }
        }

        #endregion

        public string hubName;
        public int startScene;
        public int newStartScene;
        public List<int> sceneList;
        public List<int> newSceneList;

        // naming of file
        public SceneListData(string newHubName) : this()
        {
            // The this() chain has already created both lists, and the hub name set here selects
            // which save file filePath returns.
            hubName = newHubName;
        }

        public SceneListData()
        {
            sceneList = new List<int>();
            newSceneList = new List<int>();
        }

    }
}
