/*
 * Persisted model of the hub library. It holds two description strings and a list of HubInfoModel
 * entries, stored in a fixed file under Application.persistentDataPath.
 */
using  System.Collections.Generic;
using  UnityEngine;

namespace PanoramaVideoDemo.Model.UserData
{
    public class HubLibraryData : SavableData<HubLibraryData>
    {
        #region path

        public override string filePath
            => System.IO.Path.Combine(Application.persistentDataPath, AppConstant.FILE_NAME_HUBLIST);

        #endregion

        public string descriptionText1;
        public string descriptionText2;
        public List<HubInfoModel> hubList;
    }
}
