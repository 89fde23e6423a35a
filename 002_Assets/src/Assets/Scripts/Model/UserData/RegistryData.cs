/*
 * Holds one registration code string and saves it to a fixed file name combined with
 * Application.persistentDataPath.
 */
using  System.IO;
using  UnityEngine;

namespace PanoramaVideoDemo.Model.UserData
{
    /// <summary>
    /// data model for user's registration data
    /// </summary>
    public class RegistryData : SavableData<RegistryData>
    {
        #region save path
        public override string filePath
            => Path.Combine(Application.persistentDataPath, AppConstant.FILE_NAME_REGISTRY);

        #endregion

        public string registrationCode;

    }
}
