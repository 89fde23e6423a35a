/*
 * Persisted user settings in which each property setter raises OnSettingChangedEvent only when its
 * value actually changes. Callers can batch changes by calling SetEditing(true), assigning values,
 * then SetEditing(false), which fires the event once at the end. SetToDefault and
 * SetValueFromSettingData assign through the same setters, so they notify listeners too unless
 * editing mode is on. GetMainVersionNumber turns the stored version string into an integer.
 */
using  System;
using  System.IO;
using  UnityEngine;

namespace PanoramaVideoDemo.Model.UserData
{
    public class UserSettingData : SavableData<UserSettingData>
    {
        #region path

        public override string filePath
            => Path.Combine(Application.persistentDataPath, AppConstant.FILE_NAME_SETTING);

        #endregion

        // NOTE: implement get/set with onChange
        #region getter and setter return event

        public event Action OnSettingChangedEvent;

        #endregion

        #region getter and setter

        /// <summary>
        /// Every property below follows the same setter pattern: it assigns the backing field and
        /// notifies only on a real change, so assigning the same value again raises nothing.
        /// </summary>
        public string saveVersion
        {
            get
            { return _saveVersion; }
            set
            {
                if (_saveVersion != value)
                {
                    _saveVersion = value;
                    SettingChanged();
                }
            }
        }
        private string _saveVersion;


        public MediaSourceQualityType maxVideoType
        {
            get
            { return _maxVideoType; }
            set
            {
                if (_maxVideoType != value)
                {
                    _maxVideoType = value;
                    SettingChanged();
                }
            }
        }
        private MediaSourceQualityType _maxVideoType;

        public bool vrModeEnableAtStart
        {
            get
            { return _vrModeEnableAtStart; }
            set
            {
                if (_vrModeEnableAtStart != value)
                {
                    _vrModeEnableAtStart = value;
                    SettingChanged();
                }
            }
        }
        private bool _vrModeEnableAtStart;

        public bool enableController
        {
            get
            { return _enableController; }
            set
            {
                if (_enableController != value)
                {
                    _enableController = value;
                    SettingChanged();
                }
            }
        }
        private bool _enableController;


        public bool enableGoogleAnalytic
        {
            get
            { return _enableGoogleAnalytic; }
            set
            {
                if (_enableGoogleAnalytic != value)
                {
                    _enableGoogleAnalytic = value;
                    SettingChanged();
                }
            }
        }
        private bool _enableGoogleAnalytic;


        public bool enableStreaming
        {
            get
            { return _enableStreaming; }
            set
            {
                if (_enableStreaming != value)
                {
                    _enableStreaming = value;
                    SettingChanged();
                }
            }
        }
        private bool _enableStreaming;


        public MediaSourceQualityType streamingQuality
        {
            get
            { return _streamingQuality; }
            set
            {
                if (streamingQuality != value)
                {
                    _streamingQuality = value;
                    SettingChanged();
                }
            }
        }
        private MediaSourceQualityType _streamingQuality;

        public bool enableDownloadAllMediaAtStart
        {
            get
            { return _enableDownloadAllMediaAtStart; }
            set
            {
                if (_enableDownloadAllMediaAtStart != value)
                {
                    _enableDownloadAllMediaAtStart = value;
                    SettingChanged();
                }
            }
        }
        private bool _enableDownloadAllMediaAtStart;

        public bool hubValueInited
        {
            get
            { return _hubValueInited; }
            set
            {
                if (_hubValueInited != value)
                {
                    _hubValueInited = value;
                    SettingChanged();
                }
            }
        }
        private bool _hubValueInited;

        #endregion

        /// <summary>
        /// While this is true, SettingChanged returns without raising the event. It starts false,
        /// so setters notify immediately by default.
        /// </summary>
        private bool editMode = false;

        /// <summary>
        /// Streaming quality defaults to full HD but drops to HD when maxVideoType is HD.
        /// maxVideoType and hubValueInited are left untouched, and saveVersion is set to an empty
        /// string only when it is null.
        /// </summary>
        public void SetToDefault()
        {
            enableController = true;
            enableStreaming = true;
            enableGoogleAnalytic = false;
            streamingQuality = MediaSourceQualityType.type_fullHD;
            if (maxVideoType == MediaSourceQualityType.type_HD)
            {
                streamingQuality = MediaSourceQualityType.type_HD;
            }
            enableDownloadAllMediaAtStart = false;
            vrModeEnableAtStart = false;
            if (saveVersion == null)
            {
                saveVersion = string.Empty;
            }
        }

        /// <summary>
        /// Copies the user-facing settings from another instance and leaves saveVersion,
        /// maxVideoType and hubValueInited as they are.
        /// </summary>
        public void SetValueFromSettingData(UserSettingData newData)
        {
            vrModeEnableAtStart = newData.vrModeEnableAtStart;
            enableController = newData.enableController;
            enableGoogleAnalytic = newData.enableGoogleAnalytic;
            enableStreaming = newData.enableStreaming;
            streamingQuality = newData.streamingQuality;
            // Raises the copied quality to maxVideoType whenever it compares lower as an enum
            // value. That second assignment can fire a second change event.
            if (streamingQuality < maxVideoType)
            {
                streamingQuality = maxVideoType;
            }
            enableDownloadAllMediaAtStart = newData.enableDownloadAllMediaAtStart;
        }

        /// <summary>
        /// A null, empty or dot-free version gives 0. Otherwise the first two dot-separated parts
        /// are concatenated and parsed, so "1.2.3" becomes "12" and 12, and "2.10" gives 210.
        /// </summary>
        public int GetMainVersionNumber()
        {
            if (string.IsNullOrEmpty(saveVersion) || !saveVersion.Contains("."))
            {
                return 0;
            }
            string[] splitResult = saveVersion.Split('.');
            return int.Parse(splitResult[0] + splitResult[1]);
        }

        /// <summary>
        /// Turning editing on only suppresses events. Turning it off always raises one event, even
        /// if no setting changed in the meantime.
        /// </summary>
        public void SetEditing(bool newEditMode)
        {
            editMode = newEditMode;
            if (editMode == false)
            {
                SettingChanged();
            }
        }

        /// <summary>
        /// Central notifier; when no listener is subscribed, nothing happens.
        /// </summary>
        void SettingChanged()
        {
            if (editMode)
                return;

            if (OnSettingChangedEvent != null)
            {
                OnSettingChangedEvent.Invoke();
            }
        }

    }

}
