using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GalvaRio;
using GalvaRio.IO;
using GalvaRio.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Utilities;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using WanzyeeStudio.Json;
using Application = UnityEngine.Application;
using Debug = UnityEngine.Debug;

namespace PanoramaVideoDemo {
	public class DataContainer {

		public static DataContainer instance { get; private set; }

		public AppDeviceInfoModel appDeviceInfo { get; private set; }
		public AppSettingModel appSettingSelf { get; private set; }
		public AppSettingModel appSetting { get; private set; }
		public HubSettingModel hubSetting { get; private set; }

		public bool enableMultiHub {
			get{
				if(appSettingSelf != null) {
					return appSettingSelf.enableMultiHub;
				}
				return false;
			}
		}

		//for debug mode
		public bool isDebugMode {
			get{
				if(hubSetting != null) {
					return hubSetting.debugMode;
				}
				return false;
			}
		}
		
		public bool enableStreaming {
			get { return userSettingData != null ? userSettingData.enableStreaming : false; }
		}

		/// <summary>
		/// Unlike isDebugMode, gazeClickDelayMS and showWatermark have no fallback and need
		/// hubSetting to be non-null.
		/// </summary>
		public int gazeClickDelayMS {
			get{ return hubSetting.gazeClickDelayMS; }
		}

		public bool showWatermark {
			get { return hubSetting.showWatermark; }
		}

		//for start scene
		public bool startAsStreaming { get; private set; }
		public bool offlineMode { get; private set; }

		//for prepare screen
		public List<RollingTextGroupModel> loadingRollingText { get; private set; }

		//for production's downloaded scene data
		private SceneDataManager _sceneDataManager = null;
		/// <summary>
		/// Created lazily with a null folder if read before SetHubEntry.
		/// </summary>
		public SceneDataManager sceneDataManager {
			get{
				if(_sceneDataManager == null) {
					_sceneDataManager = SceneDataManager.CreateInstance(null);
				}
				return _sceneDataManager;
			}
			private set{ _sceneDataManager = value; }
		}

		//for app internal data
		public UserSettingData userSettingData { get; private set; }
		public RegistryData registryData { get; private set; }
		public HubLibraryData hubLibraryData { get; private set; }
		
		//for hub select mode (Multi-entry mode)
		public int selectedHubIndex { get; private set; }
		public int selectedSceneId { get; private set; }
		public bool selectedSceneStreaming { get; private set; }
		public bool selectedSceneAutoPlay { get; private set; }
		public int selectedSceneStartPosition { get; private set; }
		public SceneCommandModel endSceneCommandOverride { get; private set; }

		//for message
		public Queue<string> appToUserMessage { get; private set; }
		public event Action appToUserMessageChangedEvent;

		//the important handler that be called when data loaded
		public event Action OnDataLoadedEvent;

		//the handlers that be called on setting changed
		public event Action OnSettingChangedEvent;

		/// <summary>
		/// Runs once, on first use of the type. CallForInstance exists only to trigger this.
		/// </summary>
		static DataContainer() {
			instance = new DataContainer();
		}

		/// <summary>
		/// DataIssueResolver runs before any LoadData call below, so JSON reads made during
		/// construction already use the default converters.
		/// </summary>
		private DataContainer() {
			Debug.Log("DataContainer static ctor called. DataContainer will be initialized");
			//transfer deprecated data
			TransferDeprecatedData();

			//other initializations
			DataIssueResolver();
			offlineMode = false;
			loaded = false;

			//select none as default
			selectedHubIndex = -1;

			//init
			appDeviceInfo = new AppDeviceInfoModel();
			loadingRollingText = new List<RollingTextGroupModel>();

			//hub setting
			hubSetting = HubSettingModel.LoadData(false);

			//load user's setting
			LoadUserSetting();

			//load private saved data
			registryData = RegistryData.LoadData(true);
			hubLibraryData = HubLibraryData.LoadData(true);

			//for multi entry mode
			appToUserMessage = new Queue<string>();
		}

		//force DataContainer to call this so that static DataContainer will be created if not created
		public void CallForInstance() {
			//so do nothing
		}

		/// <summary>
		/// The CachedList.dat check must run before the delete loop below, which removes that file.
		/// Once it is gone, the Videos and cache folders are never wiped again.
		/// </summary>
		private void TransferDeprecatedData() {
			//delete internal file and folder
			string[] deleteFiles = new string[]{
				"Setting.json","CachedList.dat","root.json",
				"SceneEntryStatus.json","MenuDownloadStatus.json"
			};

			//int old version check
			if(FileManager.ExistFile(
				GalvaRioUtility.PathCombiner(new string[]{Application.persistentDataPath,"CachedList.dat"})
			)){
				//delete video to update codec support
				string videos = GalvaRioUtility.PathCombiner(new string[]{Application.persistentDataPath,"Videos"});
				if(Directory.Exists(videos)){
					Directory.Delete(videos,true);
				}

				//and delete all cache folder
				if(Directory.Exists(NetworkConstant.PATH_CACHE)){
					Directory.Delete(NetworkConstant.PATH_CACHE,true);
				}
			}

			//delete deprecated files
			foreach(string target in deleteFiles){
				FileManager.DeleteFile(
					GalvaRioUtility.PathCombiner(new string[]{Application.persistentDataPath,target})
				);
			}
		}

		private void DataIssueResolver() {
			// Replaces the process-wide default used by every JsonConvert call that gets no
			// explicit settings.
			JsonConvert.DefaultSettings = () => {
				var settings = new JsonSerializerSettings();
				settings.Converters = new List<JsonConverter>{
					new Vector2Converter(),
					new Vector3Converter(),
					new ColorConverter(),
					new QuaternionConverter(),
					new Newtonsoft.Json.Converters.StringEnumConverter()
				};
				return settings;
			};

			//for Unity AOT(JIT not support IL2CPP build) enumeration to avoid error
			SceneDataModel tmp = new SceneDataModel();
			HubLibraryData tmp2 = new HubLibraryData();
			MediaSourceDataCollection tmp3 = new MediaSourceDataCollection();
			RegistryData tmp4 = new RegistryData();
			SceneListData tmp5 = new SceneListData();
			UserSettingData tmp6 = new UserSettingData();
			AotHelper.EnsureList<int>();
			AotHelper.EnsureList<HubInfoModel>();
			AotHelper.EnsureList<SceneDataModel>();
			AotHelper.EnsureList<MediaSourceDataCollection>();
			AotHelper.EnsureList<RegistryData>();
			AotHelper.EnsureList<SceneListData>();
			AotHelper.EnsureList<UserSettingData>();
			AotHelper.EnsureDictionary<int, String>();
			AotHelper.EnsureDictionary<int, int>();
			AotHelper.EnsureDictionary<string, string>();
			AotHelper.EnsureDictionary<int, MediaSourceData>();
			AotHelper.EnsureDictionary<string, System.Object>();
		}
		
		public void SwitchToOfflineMode() {
			// The message is queued only when switching into offline mode, not on repeated calls.
			if(offlineMode) {
				//return if already have offline flag
				return;
			}
			AddUserMessage(LocalizeReader.GetString("UserMessage_OfflineMode"));
			offlineMode = true;
		}
		
		public void SwitchToOnlineMode() {
			offlineMode = false;
		}
		
		public void SetStartIsStream(bool result) {
			startAsStreaming = result;
		}
		
		public void SetAppSettingSelf(AppSettingModel model) {
			Debug.Log("DataContainer.SetAppSettingSelf() integrated AppSetting loaded. model=\r\n" + model);
			appSettingSelf = model;
			//nothing else to do

		}

		public void SetAppSetting(AppSettingModel model) {
			Debug.Log("DataContainer.SetAppSetting() AppSetting loaded. model=\r\n" + model);
			appSetting = model;
			//nothing else to do
		}
		
		public void SetHubSetting(HubSettingModel model) {
			Debug.Log("DataContainer.SetHubSetting() HubSetting loaded. model=\r\n" + model);
			hubSetting = model;
			// Multi-hub mode is decided by appSettingSelf, not appSetting. With no hub selected
			// (-1), the model is kept in memory but not saved anywhere.
			if(enableMultiHub) {
				if(selectedHubIndex >= 0) {
					hubLibraryData.hubList[selectedHubIndex].hubSetting = model;
					hubLibraryData.SaveData();
				}
			}else if(hubSetting != null) {
				hubSetting.SaveData();
			}
		}
		
		private void LoadUserSetting() {
			//user setting will load as user setting model and auto assign default if none
			userSettingData = UserSettingData.LoadData(true);
			userSettingData.OnSettingChangedEvent += ApplyUserSetting;

			//check if update event needed
			UpdateUserSetting();
		}

		private void ApplyUserSetting() {
			userSettingData.SaveData();

			//inform other controller
			if(OnSettingChangedEvent != null) {
				OnSettingChangedEvent();
			}
		}

		/// <summary>
		/// Saved data older than main version 17 is reset to defaults, and saveVersion is then
		/// stamped with the app version in every case.
		/// </summary>
		private void UpdateUserSetting() {
			userSettingData.SetEditing(true);
			//check user setting version
			int mainVersionInt = userSettingData.GetMainVersionNumber();

			//if version number is smaller than 17, it means this saved data using old data structure, set it to default
			if(mainVersionInt < 17) {
				Debug.LogWarning("DataContainer.LoadUserSetting(): user setting version is old. Set userSettings to program default.");

				//clear hubValueInited flag
				userSettingData.hubValueInited = false;

				//reset to default
				userSettingData.SetToDefault();

				//no need to save. program will save at end
			}

			//the saved version should always be the app version regardless saving anything
			userSettingData.saveVersion = Application.version;

			userSettingData.SetEditing(false);
		}

		/// <summary>
		/// Handlers run while loaded is still false, and each call raises the event again.
		/// </summary>
		public void ConfirmDataLoaded() {
			if(OnDataLoadedEvent != null) {
				OnDataLoadedEvent();
			}
			loaded = true;
		}

		public bool loaded { get; private set; }

		public void SetPrepareScreen(List<RollingTextGroupModel> newRollingText) {
			loadingRollingText = newRollingText;
		}

		public void SetSelectedScene(int newId, bool isStreaming = false, int startPosition = 0, bool autoPlay = true, SceneCommandModel _endSceneCommandOverride = null) {
			// An id the manager does not know is ignored, and the previous selection stays.
			if(sceneDataManager.SceneExist(newId)){
				selectedSceneId = newId;
				selectedSceneStreaming = isStreaming;
				selectedSceneStartPosition = startPosition;
				selectedSceneAutoPlay = autoPlay;
				endSceneCommandOverride = _endSceneCommandOverride;
			}
		}

		public void SetRegistryCode(string newCode) {
			registryData.registrationCode = newCode;
			registryData.SaveData();
		}

		public void SaveHubEntryInfo(HubLibraryData newEntryData) {
			hubLibraryData = newEntryData;
			hubLibraryData.SaveData();
		}

		/// <summary>
		/// The index is not range-checked. selectedHubIndex is set first so that SetHubSetting
		/// below stores the setting into this hub's library entry.
		/// </summary>
		public void SetHubEntry(int index) {
			selectedHubIndex = index;
			HubInfoModel hubInfo = hubLibraryData.hubList[index];
			Debug.Log("DataContainer.SetHubEntry() hub selected, info=\r\n" + hubLibraryData.hubList[index]);

			//should be on if in multi-entry mode
			hubInfo.apiSetting.enableMultiHub = true;

			// Each run of unsupported characters becomes "_" plus the four-digit hex code of every
			// character in it, except a lone space, which becomes just "_". Example: "My Hub!"
			// gives "My_Hub_0021", and "A  B" gives "A_00200020B".
			string pattern = "[^0-9a-zA-Z_]+";// pattern that recognize any charactor that is not support folder path
			string replacement = "_";//change into underscore, followed by the character codes unless it is a single space (names stay apart)

			//directly set folder name that will be used as entry folder name and cache folder name
			string folderName = Regex.Replace(hubInfo.hubName,pattern,m => m.Value == " " ? replacement : replacement + string.Concat(m.Value.Select(c => ((int)c).ToString("x4"))));

			// Replaces the lazily created default manager, so scene lookups after this use this
			// hub's folder.
			sceneDataManager = SceneDataManager.CreateInstance(folderName);

			//pass to settings
			SetHubSetting(hubInfo.hubSetting);
			SetAppSetting(hubInfo.apiSetting);
		}

		//message
		public void AddUserMessage(string newMessage) {
			// A message already waiting in the queue is dropped, and no change event fires.
			if(appToUserMessage.Contains(newMessage)) {
				return;
			}
			appToUserMessage.Enqueue(newMessage);
			if(appToUserMessageChangedEvent != null) {
				appToUserMessageChangedEvent();
			}
		}
	}
}
