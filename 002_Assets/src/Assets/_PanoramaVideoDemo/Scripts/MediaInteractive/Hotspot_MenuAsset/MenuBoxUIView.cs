/*
 * Lays menu items out six to a page inside a paging manager with a slider, and forwards each
 * item's play click to the subscribers of menuItemPlayClickEvent. LoadPaging has to run before
 * LoadMenu, which the owning hotspot drives as a coroutine, adding each available item a frame or
 * two at a time. UnloadMenu returns items to the object pool and UnloadPaging clears pages and
 * destroys the slider. ResetValue drops all play-click subscribers, so a box taken from the pool
 * starts with none.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using GalvaRio.Network;
using GalvaRio;
using PanoramaVideoDemo.UI;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.Model;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu
{
    public class MenuBoxUIView : BaseBoxUIView
    {
        [Header("MenuUIView")]
        [SerializeField] private UIPageItem contentPagePrefab;
        [SerializeField] private UIPagingManager contentPagingManager;
        [SerializeField] private UIPagingSlider contentPagingSliderPrefab;
        [SerializeField] private Vector3 sliderRelativePosition;
        [SerializeField] private MenuMediaItem sceneItemPrefab;

        /// <summary>
        /// Items created by LoadMenu, kept so UnloadMenu can return each one to the pool.
        /// </summary>
        List<MenuMediaItem> menuItemList = new List<MenuMediaItem>();


        #region Auto Actions
        public event System.Action<int, bool> menuItemPlayClickEvent;

        public override void ResetValue() {
            base.ResetValue();

            menuItemPlayClickEvent = null;
        }
        #endregion


        #region Paging
        private UIPagingSlider pagingSlider;

        /// <summary>
        /// A new slider is created on every call and only UnloadPaging destroys it.
        /// </summary>
        public void LoadPaging() {
            pagingSlider = Instantiate(contentPagingSliderPrefab, contentPagingManager.transform, false);
            pagingSlider.transform.localPosition = sliderRelativePosition;

            contentPagingManager.SetSlider(pagingSlider);
        }

        public void UnloadPaging() {
            contentPagingManager.ClearPages();
            if (pagingSlider != null) Destroy(pagingSlider.gameObject);
        }

        #endregion

        #region Menu Items
        public void UnloadMenu() {
            // Items are pooled rather than destroyed, under the same key LoadMenu retrieves them
            // with.
            if (menuItemList.Count > 0) {
                foreach (var menuEntry in menuItemList) {
                    ObjectPoolSystem.AddToPooling(AppConstant.OBJECT_KEY_MENU_ITEM, menuEntry.gameObject);
                }
                menuItemList.Clear();
            }
        }

        /// <summary>
        /// validItemCount starts at -1 so the first accepted item makes it 0 and opens the first
        /// page; with 14 accepted items, counts 0, 6 and 12 open pages, giving pages of 6, 6 and 2
        /// items.
        /// </summary>
        public IEnumerator LoadMenu(List<MenuElementItemDataModel> menuItemDataList) {

            int validItemCount = -1;

            UIPageItem currentPage = null;

            foreach (var entry in menuItemDataList) {
                // Scene data is first requested with the second argument true unless offline; when
                // that gives null while online, the lookup is retried with false.
                SceneDataModel tempSdm = DataContainer.instance.sceneDataManager.GetSceneData(entry.targetSceneEntry.targetSceneId, !DataContainer.instance.offlineMode);

                if(tempSdm == null && !DataContainer.instance.offlineMode) {
                    tempSdm = DataContainer.instance.sceneDataManager.GetSceneData(entry.targetSceneEntry.targetSceneId, false);
                }

                // Entries failing IsMenuItemAvailable are skipped before counting, so they leave
                // no gap on a page.
                if (MenuUtility.IsMenuItemAvailable(tempSdm) == false) continue;

                //wait 1 frame
                yield return null;

                // With download-all enabled, a playable scene not yet marked userDownloaded is
                // marked and saved once.
                if(DataContainer.instance.userSettingData.enableDownloadAllMediaAtStart) {
                    //+v2.1, add download all method for newly listed scene inside menulist
                    if(DataContainer.instance.sceneDataManager.IsScenePlayable(tempSdm, false) && tempSdm.userDownloaded == false) {
                        tempSdm.userDownloaded = true;
                        tempSdm.SaveData();
                    }
                }
                validItemCount++;

                //create new page if needed
                if (validItemCount % 6 == 0) {
                    currentPage = Instantiate(contentPagePrefab);
                    contentPagingManager.AddPage(currentPage);
                }
                yield return null;

                // currentPage is set by this point, because the first counted item always opens a
                // page.
                GameObject tempMenuItemObj = ObjectPoolSystem.RetrieveFromPooling(AppConstant.OBJECT_KEY_MENU_ITEM, currentPage.transform, Vector3.zero, true);
                MenuMediaItem tempUiView = null;
                if (tempMenuItemObj == null) {
                    tempUiView = Instantiate(sceneItemPrefab, currentPage.transform, false);
                } else {
                    tempUiView = tempMenuItemObj.GetComponent<MenuMediaItem>();
                }
                tempUiView.SetView(entry, tempSdm, MenuVideoItem_PlayClicked);
                tempUiView.InitializeStatus();

                menuItemList.Add(tempUiView);

                //wait 1 frame
                yield return null;


            }
        }

        /// <summary>
        /// Does nothing when no one is subscribed, as after ResetValue.
        /// </summary>
        private void MenuVideoItem_PlayClicked(int sceneId, bool streaming = false) {
            if(this.menuItemPlayClickEvent != null) {
                this.menuItemPlayClickEvent(sceneId, streaming);
            }
        
        }

        #endregion
    }
}
