/*
 * Persistent singleton that boots the app and relays app-wide lifecycle signals. On the first
 * Awake it keeps itself across scene loads, logs device information, hooks Unity's log stream to
 * report exceptions, loads default app and hub settings into DataContainer, picks a quality level
 * and loads shared feature assets; later copies destroy their GameObject. Each frame it drives
 * VRSystemService, and after all Updates it raises onAppTickEvent and then checks back navigation.
 * Other code keeps the device awake through SetPreventSleep keys, whose count also decides
 * onAppReadyToPauseEvent, while pause and externally triggered focus changes are forwarded as
 * static events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalvaRio;
using GalvaRio.CustomInput;
using PanoramaVideoDemo.Analytics;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using PanoramaVideoDemo.UI;
using Newtonsoft.Json;

namespace PanoramaVideoDemo
{
    public class AppManager : MonoBehaviour
    {
        #region MEMBER
        public static AppManager instance { get; private set; }
        public static event System.Action<bool> onAppFocusEvent;
        public static event System.Action<bool> onAppReadyToPauseEvent;
        public static event System.Action<bool> onAppPauseEvent;
        public static event System.Action onAppTickEvent;
        [SerializeField] private TextAsset appSettingTextAsset;
        [SerializeField] private TextAsset hubDefaultSettingTextAsset;
        [Space(10)]
        [SerializeField] private Transform objectPoolContainer;
        /// <summary>
        /// Set of reasons currently keeping the screen awake. Because it is a HashSet, adding one
        /// key twice counts once, and a single remove clears it.
        /// </summary>
        private HashSet<string> preventSleepKeys;
        #endregion
        #region CALLBACK
        private void Awake()
        {
            // The first instance to wake becomes the singleton. Any later copy is destroyed and
            // returns before it subscribes to the log or loads settings, so those steps run only
            // once.
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }
            LogAppStartInfo();
            Application.logMessageReceived += ReportAppException;
            preventSleepKeys = new HashSet<string>();
            LoadInitialSetting();
            SetQuality();
            InitExtraFeature();
            ObjectPoolSystem.SetPoolingParent(objectPoolContainer);
        }
        private string[] GetCmdArgs()
        {
            // Returns an empty array rather than null when the runtime throws or yields nothing,
            // so callers can enumerate the result directly.
            string[] args = null;
            try
            {
                args = System.Environment.GetCommandLineArgs();
            }
            catch
            {
            }
            if (args == null)
            {
                args = new string[0];
            }
            return args;
        }
        private void LogAppStartInfo()
        {
            Dictionary<string, string> appInfo = new Dictionary<string, string>()
            {
                {"Application.version", Application.version },
                {"Application.internetReachability", Application.internetReachability.ToString() },
                {"AppDeviceInfoModel", DataContainer.instance.appDeviceInfo.GetFullString() },
                {"Application.installerName", Application.installerName },
                {"Application.persistentDataPath", Application.persistentDataPath },
                {"DiskUtils.CheckAvailableSpace", GetAvailableStorageSpaceMB().ToString() },
                {"SystemInfo.maxTextureSize", SystemInfo.maxTextureSize.ToString() },
                {"SystemInfo.systemMemorySize", SystemInfo.systemMemorySize.ToString() },
                {"SystemInfo.graphicsMemorySize", SystemInfo.graphicsMemorySize.ToString() },
                {"SystemInfo.graphicsUVStartsAtTop", SystemInfo.graphicsUVStartsAtTop.ToString() },
                {"Input.mousePresent", Input.mousePresent.ToString() },
                {"ScreenSize", string.Format("{0}*{1}", Screen.width, Screen.height) }
            };
            if (PlatformSpec.IsWindows())
            {
                appInfo.Add("Arguments", GetCmdArgs().EnumerableToString(false));
            }
            AppUtility.PrintDictLog("App started. Here are the infos", appInfo);
        }
        private void LoadInitialSetting()
        {
            // Runs only when no app setting is present yet, so a setting loaded earlier is kept.
            // Each of the two slots gets its own call on the same bundled text.
            if (DataContainer.instance.appSetting == null)
            {
                DataContainer.instance.SetAppSettingSelf(APICommunicationService.GetAppSettingFromText(appSettingTextAsset.text));//Init Default
                DataContainer.instance.SetAppSetting(APICommunicationService.GetAppSettingFromText(appSettingTextAsset.text));//Init Default
            }
            // The hub setting comes from the bundled hub default asset when one is assigned;
            // otherwise hub fields are parsed from the app setting text.
            if (DataContainer.instance.hubSetting == null)
            {
                //If this app is a hub edition, try to fetch default setting
                if (hubDefaultSettingTextAsset != null)
                {
                    DataContainer.instance.SetHubSetting(JsonConvert.DeserializeObject<HubSettingModel>(hubDefaultSettingTextAsset.text.Trim()));
                }
                else
                {
                    //If that file is not exist, try to create one.
                    Debug.Log("AppManager.LoadInitialSetting(): hubDefaultSettingTextAsset not exist, create default one from RegistryHubSetting.");
                    DataContainer.instance.SetHubSetting(APICommunicationService.GetHubSettingFromText(appSettingTextAsset.text));
                }
            }
        }
        private void InitExtraFeature()
        {
            //Init Default Asset Container
            DefaultMediaAssetContainer.Load();
            AppFeatureAsset.Load();
            //Init Google Analytic
            AppAnalytic.Initialize();
        }
        private void SetQuality()
        {
            // The editor always uses index 3. Builds without VR use 0 on mobile and 1 elsewhere,
            // and VR builds take the level VRSystemService suggests. Passing true as the second
            // argument applies costly changes, such as anti-aliasing, immediately.
            if (PlatformSpec.IsEditor())
            {
                QualitySettings.SetQualityLevel(AppConstant.QUALITY_LEVEL_VR_MOBILE_HIGH, true);
            }
            else
            {
                if (VRSystemService.xrSystem == XRSystemType.NoneVR)
                {
                    if (PlatformSpec.IsMobilePlatform())
                    {
                        QualitySettings.SetQualityLevel(AppConstant.QUALITY_LEVEL_NOVR_LOW, true);
                    }
                    else
                    {
                        QualitySettings.SetQualityLevel(AppConstant.QUALITY_LEVEL_NOVR_HIGH, true);
                    }
                }
                else
                {
                    QualitySettings.SetQualityLevel(VRSystemService.suggestQualityLevel, true);
                }
            }
            // QualitySettings.names is indexed by the level just applied, so the log shows the
            // preset's display name.
            Debug.Log("AppManager.SetQuality(): quality set to " + QualitySettings.names[QualitySettings.GetQualityLevel()]);
        }
        private void Start()
        {
            // Start runs after this object's Awake, so the quality level chosen there is already
            // in effect when the VR view is refreshed.
            VRSystemService.RefreshVRView();
        }
        #endregion
        #region PUBLIC
        /// <summary>
        /// Returns true while no AppManager has completed its Awake.
        /// </summary>
        public static bool IsSceneTestMode()
        {
            return instance == null;
        }
        public static int GetAvailableStorageSpaceMB()
        {
            // 4096 is the fallback returned when the disk query throws, so callers get a number
            // instead of an exception, and the error is only logged.
            int freeSpaceMB = 4096;
            try
            {
                freeSpaceMB = SimpleDiskUtils.DiskUtils.CheckAvailableSpace(true);
            }
            catch (System.Exception ex)
            {
                Debug.LogError("DiskUtils.CheckAvailableSpace() is not useable!!!!!!! error=" + ex.Message);
            }
            return freeSpaceMB;
        }
        #endregion
        #region UPDATE
        private void OnApplicationQuit()
        {
            NavigationManager.AppExitCalled();
        }

        private void Update()
        {
            VRSystemService.Update();
        }
        private void Update_Test()
        {
            //Update text
            List<string> displayText = new List<string>();
            displayText.Add(Input.GetAxis(InputConstant.Axis_Name_ID(CommonInputID.p0_fire1)).ToString());
            DynamicSceneUIManager.SetDebugText(displayText);
        }
        private void LateUpdate()
        {
            // LateUpdate runs after every Update of the frame, so tick subscribers see state
            // already updated this frame. The back-click check runs after the tick handlers.
            if (onAppTickEvent != null)
            {
                onAppTickEvent();
            }
            NavigationManager.Update_BackClick();
        }
        /// <summary>
        /// Set if the device is allowed to sleep
        /// </summary>
        /// <param name="prevent">If true, app will prevent sleep.</param>
        /// <param name="preventKey">Different key represent different "Reason for not letting system sleep"</param>
        public static void SetPreventSleep(bool prevent, string preventKey)
        {
            // Without the singleton there is no key set, so the call is ignored and neither the
            // screen timeout nor the event changes.
            if (instance == null)
            {
                return;
            }
            if (prevent)
            {
                instance.preventSleepKeys.Add(preventKey);
            }
            else
            {
                instance.preventSleepKeys.Remove(preventKey);
            }
            // Worked example: adding "video" and then "download" gives a count of 2, so the screen
            // never sleeps. Removing "video" leaves 1. Removing "download" gives 0, which restores
            // the system timeout and raises onAppReadyToPauseEvent(true).
            int count = instance.preventSleepKeys.Count;
            //Set Screen sleep status
            if (AppFeatureOption.FEATURE_SWITCH_NOSLEEP == true)
            {
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
            }
            else
            {
                if (count <= 0)
                {
                    Screen.sleepTimeout = SleepTimeout.SystemSetting;
                }
                else
                {
                    Screen.sleepTimeout = SleepTimeout.NeverSleep;
                }
            }
            //Notify modules that are doing self callback
            if (count <= 0)
            {
                Debug.Log("AppManager.SetPreventSleep() app is safe to sleep. preventSleepCount=" + count);
                if (onAppReadyToPauseEvent != null)
                {
                    onAppReadyToPauseEvent(true);
                }
            }
            else
            {
                Debug.Log("AppManager.SetPreventSleep() app can't sleep right now. preventSleepCount=" + count);
                if (onAppReadyToPauseEvent != null)
                {
                    onAppReadyToPauseEvent(false);
                }
            }
        }

        private void OnApplicationFocus(bool focus)
        {
            // Unity's own focus callback is only logged here. onAppFocusEvent fires only through
            // FireAppFocusChangeEvent.
            Debug.Log("OnApplicationFocus called focused=" + focus);
        }

        private void OnApplicationPause(bool pause)
        {
            Debug.Log("OnApplicationPause called, paused=" + pause);
            //Notify modules that are doing self callback
            if (onAppPauseEvent != null)
            {
                onAppPauseEvent(pause);
            }
        }

        public void FireAppFocusChangeEvent(bool isFocused)
        {
            Debug.Log("AppManager.FireAppFocusChangeEvent() event triggered, isFocused=" + isFocused);
            if (onAppFocusEvent != null)
            {
                onAppFocusEvent(isFocused);
            }
        }

        private void ReportAppException(string condition, string stackTrace, LogType type)
        {
            // Only LogType.Exception entries are forwarded. Errors, assertions and warnings logged
            // through Debug are not reported.
            if (type == LogType.Exception)
            {
                APICommunicationService.ReportError(0, string.Empty, "Unity Exception: \r\n" + condition, stackTrace, null, null);
            }
        }

        /// <summary>
        /// Meant to be run with StartCoroutine. WaitForSeconds uses scaled time, so a
        /// Time.timeScale of 0 holds back the callback. A null callback is skipped.
        /// </summary>
        public System.Collections.IEnumerator DelayMethod(float second, System.Action callBack)
        {
            yield return new WaitForSeconds(second);
            callBack?.Invoke();
        }
        #endregion
    }
}
