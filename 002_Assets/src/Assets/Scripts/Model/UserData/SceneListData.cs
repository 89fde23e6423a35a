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
                if (string.IsNullOrEmpty(hubName))
                {
                    return GalvaRioUtility.PathCombiner(
                            Application.persistentDataPath,
                            "SceneData",
                            "SceneList.json");
                }
                else
                {
                    return GalvaRioUtility.PathCombiner(
                            Application.persistentDataPath,
                            "SceneData",
                            string.Format("SceneList_{0}.json", hubName));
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
            hubName = newHubName;
        }

        public SceneListData() : base()
        {
            sceneList = new List<int>();
            newSceneList = new List<int>();
        }

    }
}
