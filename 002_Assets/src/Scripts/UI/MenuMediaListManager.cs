/*
 * Builds the scene menu. StartLoadMenu filters and orders the entry ids through MenuUtility and
 * fetches their scene data. LoadMenuAsync then fills the content panel with pooled or new
 * MenuMediaItem objects, one per frame, and runs the stored callback once every item reports
 * isReadyToShow. Play clicks from items start the scene through NavigationManager with this menu's
 * end-command override.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using GalvaRio;
using GalvaRio.ExComponent;
using GalvaRio.Network;

using UnityEngine;

namespace PanoramaVideoDemo.Menu
{
    public class MenuMediaListManager : MonoBehaviour
    {

        /// <summary>
        /// Items currently shown; UnloadMenu returns them all to the pool.
        /// </summary>
        List<MenuMediaItem> menuItemList;


        [SerializeField]
        Transform contentPanel;

        [SerializeField]
        MenuMediaItem videoItemPrefab;

        [SerializeField]
        SimpleSwitchAnimationBase onOffAnim;

        /// <summary>
        /// Assigned rather than added to, so only the latest callback runs; a null argument keeps
        /// the previous one.
        /// </summary>
        event Action loadFinishedEvent;

        SceneMenuDataModel usedMenuModel;

        void Awake()
        {
            menuItemList = new List<MenuMediaItem>();
            onOffAnim.Switch(false, false);
        }

        void Start()
        {
        }


        /// <summary>
        /// The id array is copied so ProcessMenuList can remove, shuffle and cut entries without
        /// touching the model. The list is passed by ref because the cut replaces it with a new
        /// list.
        /// </summary>
        public void StartLoadMenu(SceneMenuDataModel menuModel, Action loadFinishCallback = null)
        {
            Debug.Log("MenuMediaListManager.StartLoadMenu(): Menu load starts. Total Length=" + menuModel.menuArray.Length);
            usedMenuModel = menuModel;

            if (loadFinishCallback != null)
            {
                loadFinishedEvent = loadFinishCallback;
            }

            var processedMenuData = new List<int>(menuModel.menuArray);
            MenuUtility.ProcessMenuList(ref processedMenuData, menuModel);
            var loadingModels = DataContainer.instance.sceneDataManager.GetSceneDatas(processedMenuData.ToArray(), !DataContainer.instance.offlineMode);

            if (AppFeatureOption.FEATURE_SWITCH_KEEP_CACHE_MENUGRAPHIC)
            {
                CacheManager.SetKeepMemoryCache(loadingModels.Select(x => DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(x.thumbSourceId, false)).ToArray());
            }

            Debug.Log("MenuMediaListManager.StartLoadMenu(): " + loadingModels.Length + " Menu entry ids will be loaded as menu: " 
                      + loadingModels.Select(x => x.id).EnumerableToString(false));
            StartCoroutine(LoadMenuAsync(loadingModels));
        }

        /// <summary>
        /// Unloads the previous items first, so a second StartLoadMenu rebuilds the menu rather
        /// than appending to it.
        /// </summary>
        IEnumerator LoadMenuAsync(IEnumerable<SceneDataModel> videoModelArray)
        {
            UnloadMenu();
            yield return null;


            foreach (SceneDataModel vm in videoModelArray)
            {

                if (!MenuUtility.IsMenuItemAvailable(vm))
                {
                    continue;
                }

                // With download-all enabled, a playable scene not yet marked downloaded is marked
                // and saved here, so InitializeStatus below treats it as downloaded.
                if (DataContainer.instance.userSettingData.enableDownloadAllMediaAtStart
                     && DataContainer.instance.sceneDataManager.IsScenePlayable(vm) 
                     && (!vm.userDownloaded))
                {
                    vm.userDownloaded = true;
                    vm.SaveData();
                }

                // Reuses a pooled object when one exists; a new prefab instance is made only when
                // the pool has none.
                var tempGO = ObjectPoolSystem.RetrieveFromPooling(AppConstant.OBJECT_KEY_MENU_ITEM, contentPanel, Vector3.zero, true);
                MenuMediaItem uiItem = null;
                if (tempGO == null)
                {
                    uiItem = Instantiate(videoItemPrefab, contentPanel, false);
                }
                else
                {
                    uiItem = tempGO.GetComponent<MenuMediaItem>();
                }
                menuItemList.Add(uiItem);

                var menuItemData = new MenuElementItemDataModel(vm.id, vm.name);
                menuItemData.subtitle = vm.desc;
                menuItemData.coverImageMediaId = vm.thumbSourceId;

                // SetView must run first, because InitializeStatus reads the scene it sets.
                uiItem.SetView(menuItemData, vm, MenuVideoItem_PlayClicked);
                uiItem.InitializeStatus();
                yield return null;
            }


            yield return null;

            // Waits on each item in turn; with no items, the callback runs at once.
            foreach (var mmi in menuItemList)
            {
                while (!mmi.isReadyToShow)
                {
                    yield return null;
                }
            }

            LoadFinished();
        }

        void LoadFinished()
        {
            if (loadFinishedEvent != null)
            {
                loadFinishedEvent();
            }
        }

        public void UnloadMenu()
        {
            if (menuItemList.Count > 0)
            {
                foreach (var item in menuItemList)
                {
                    ObjectPoolSystem.AddToPooling(AppConstant.OBJECT_KEY_MENU_ITEM, item.gameObject);
                }
                menuItemList.Clear();
            }
        }

        void MenuVideoItem_PlayClicked(int sceneId, bool streaming = false)
        {
            NavigationManager.StartLoadScene(sceneId, streaming, 0, true, true,
                                             usedMenuModel.endSceneCommandOverride);
        }

        /// <summary>
        /// Downloads items one at a time. It waits for each to leave NotPrepared, starts a download
        /// if the item needs one, and waits until it reports Downloaded before moving on.
        /// </summary>
        IEnumerator AutoDownloadSequence()
        {
            Debug.LogWarning("MenuMediaListManager.AutoDownloadSequence(): Auto download started, due to Option autoDownload.");
            foreach (var item in menuItemList)
            {
                while (item.currentStatus == MenuMediaItem.MenuMediaItemStatus.NotPrepared)
                {
                    yield return null;
                }
                if (item.currentStatus == MenuMediaItem.MenuMediaItemStatus.NotDownloaded
                    || item.currentStatus == MenuMediaItem.MenuMediaItemStatus.NeedUpdate)
                {
                    item.DownloadScene_Start();
                }
                while (item.currentStatus != MenuMediaItem.MenuMediaItemStatus.Downloaded)
                {
                    yield return null;
                }

            }
        }

        public void SwitchMenuOpen(bool switchOn)
        {
            onOffAnim.Switch(switchOn, false);
        }
    }
}
