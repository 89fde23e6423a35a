/*
 * Persisted map from integer keys to MediaSourceData, saved to a fixed file under
 * Application.persistentDataPath. The constructor creates the dictionary, so a new instance starts
 * with an empty, non-null map.
 */
using  GalvaRio;
using  System.Collections.Generic;
using  UnityEngine;

namespace PanoramaVideoDemo.Model.UserData
{
    public class MediaSourceDataCollection: SavableData<MediaSourceDataCollection>
    {
        #region path

        public override string filePath
            => GalvaRioUtility.PathCombiner(Application.persistentDataPath, AppConstant.FILE_NAME_MEDIASOURCE_LIST);

        #endregion

        public Dictionary<int, MediaSourceData> dataDict;

        public MediaSourceDataCollection()
        {
            dataDict = new Dictionary<int, MediaSourceData>();
        }

    }
}
