/*
 * Persists an instance of the derived type as indented JSON at the path the derived type supplies,
 * and reads it back. When AppManager.instance exists, SaveData starts one coroutine on it and
 * counts later calls, writing only once the count stops changing; without that instance it writes
 * at once. LoadData parses the file if present. On a missing file, a parse error or a null result,
 * it falls back to the initial data and either writes it out or returns null, per the flag.
 * DeleteData removes the file.
 */
using  GalvaRio.IO;
using  Newtonsoft.Json;
using  System;
using  System.Collections;
using  UnityEngine;

namespace PanoramaVideoDemo.Model
{
    public abstract class SavableData<T> where T : SavableData<T>, new()
    {
        #region save path

        /// <summary>
        /// Kept out of the JSON so the path itself is not serialized into the file it names.
        /// </summary>
        [JsonIgnore]
        public abstract string filePath { get; }

        #endregion

        /// <summary>
        /// Number of SaveData calls since the pending coroutine began; zero means no save is
        /// pending.
        /// </summary>
        private int saveCount = 0;

        public void SaveData()
        {
            // if is testing, save it immediately
            if (AppManager.instance == null)
            {
                SaveData_Immediate();
                return;
            }
            if (saveCount <= 0)
            {
                // The coroutine runs to its first yield here, recording 0, and only then is the
                // count raised to 1.
                AppManager.instance.StartCoroutine(SaveData_Coroutine());
                saveCount = 0;
            }
            saveCount += 1;
        }

        IEnumerator SaveData_Coroutine()
        {
            // wait 3 frames at most
            int currentCount = -1;
            // Repeats until three frames pass with no new call. Trace: one call leaves count 1,
            // but 0 was recorded, so it waits three more frames; then 1 equals 1, and a single
            // write follows.
            while (currentCount != saveCount)
            {
                currentCount = saveCount;
                yield return null;
                yield return null;
                yield return null;
            }
            SaveData_Immediate();

            // Clearing the count lets the next SaveData start a fresh coroutine.
            saveCount = 0;
        }

        void SaveData_Immediate()
        {
            string jsonData = JsonConvert.SerializeObject(this, Formatting.Indented);
            FileManager.Save(jsonData, filePath);
            if (AppFeatureOption.LOG_SWITCH_SAVEDATA_CONTENT)
            {
                Debug.LogFormat("SavableData.SaveData(): {0} data saved. \r\nText={1} \r\npath={2}", typeof(T).Name, jsonData, filePath);
            }
            else
            {
                Debug.LogFormat("SavableData.SaveData(): {0} data saved. \r\npath={1}", typeof(T).Name, filePath);
            }
        }

        public static T LoadData(bool autoCreateIfNotExist = true)
        {
            // A fresh default instance supplies both the path and the fallback data.
            return LoadData((new T()), autoCreateIfNotExist);
        }

        public static T LoadData(T initialData, bool autoCreateIfNotExist = true)
        {
            T data = initialData;
            bool success = false;

            // Load from local storage
            if (FileManager.ExistFile(data.filePath, false))
            {
                try
                {
                    string jsonString = FileManager.LoadFileText(data.filePath).Trim();
                    // The parsed object replaces the initial instance; JSON text of null yields
                    // null, which the check below treats as failure.
                    data = JsonConvert.DeserializeObject<T>(jsonString);
                    if (AppFeatureOption.LOG_SWITCH_SAVEDATA_CONTENT)
                    {
                        Debug.LogFormat("SavableData.LoadData(): {0} data loaded. \r\nText={1} \r\npath={2}",
                            typeof(T).Name,
                            jsonString,
                            data.filePath);
                    }
                    else
                    {
                        Debug.LogFormat("SavableData.LoadData(): {0} data loaded. \r\npath={1}",
                            typeof(T).Name,
                            data.filePath);
                    }

                    success = (data != null);
                }
                catch (Exception ex)
                {
                    Debug.LogErrorFormat("SavableData.LoadData(): {0} data load failed. \r\n Error={1}", 
                        typeof(T).Name,
                        ex.Message);
                    success = false;
                }
            }

            // if failed or not exist, create new
            if (!success)
            {
                if (autoCreateIfNotExist)
                {
                    // Restores the initial data, since data may be null after a failed parse, and
                    // writes it to disk right away so the file exists next time.
                    data = initialData;
                    Debug.LogWarningFormat("SavableData.LoadData(): {0} data does not exist. Will create a new one", typeof(T).Name);
                    data.SaveData_Immediate();
                    success = true;
                }
                else
                {
                    Debug.LogWarningFormat("SavableData.LoadData(): {0} data does not exist. Will return null", typeof(T).Name);
                    success = false;
                }
            }
            if (success)
            {
                return data;
            }
            return null;
        }

        public void DeleteData()
        {
            // A missing file is ignored silently, with nothing logged.
            if (FileManager.ExistFile(filePath, false))
            {
                FileManager.DeleteFile(filePath);
                Debug.LogFormat("SavableData.DeleteData(): {0} data deleted. \r\n path={1}", typeof(T).Name, filePath);
            }
        }

    }

}
