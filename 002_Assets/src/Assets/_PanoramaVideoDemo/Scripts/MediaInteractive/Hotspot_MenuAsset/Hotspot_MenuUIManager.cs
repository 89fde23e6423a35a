/*
 * Shows a menu hotspot whose box lists scene items on pages and starts loading the chosen scene
 * when an item's play button is clicked. The menu model is read from the additional data and
 * copied into a list, and the box is taken from the object pool (or made from the prefab), styled
 * from the hotspot model and handed to the content switcher. Loading runs in two phases: the
 * immediate step prepares the box, paging slider, processed item list and play-click wiring, and
 * the async step lets the base load finish and then drives the box's item-loading coroutine.
 * Unload empties items and paging, resets the box and returns it to the pool under the key it was
 * retrieved with.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

using GalvaRio.Network;
using GalvaRio;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.UI;
using PanoramaVideoDemo.MediaInteractive.Hotspot.RichMenu;

namespace PanoramaVideoDemo.MediaInteractive.Hotspot
{
    public class Hotspot_MenuUIManager : HotspotElementBase
    {
        [Header("Hotspot_MenuUIManager")]
        [SerializeField] private MenuBoxUIView menuBoxUIPrefab;

        private MenuBoxUIView menuBoxUI;

        SceneMenuDataModel menuDataModel;
        List<MenuElementItemDataModel> menuItemDataList;

        protected override void SetAdditionalData(Dictionary<string, object> additionalData) {
            base.SetAdditionalData(additionalData);
            // The indexer throws KeyNotFoundException when no "MenuModel" entry is present, so
            // every caller must supply it.
            object dataObj = additionalData["MenuModel"];
            menuDataModel = AppUtility.JObjectToObject<SceneMenuDataModel>(dataObj);

            //copy a list for sorting
            menuItemDataList = new List<MenuElementItemDataModel>(menuDataModel.richMenuArray);

        }

        #region BH Loading

        protected override void Load_Step_Immediate() {
            base.Load_Step_Immediate();
            Load_Step_Immediate_MenuBox();
        }
        protected void Load_Step_Immediate_MenuBox() {
            //prepare box gameobject
            menuBoxUI = ObjectPoolSystem.RetrieveFromPooling<MenuBoxUIView>("MediaInteractive_Hotspot_Menu_BoxUI", parentContainer, Vector3.zero, true);
            // When the pool returns null for this key, a new box is created from the prefab
            // instead.
            if (menuBoxUI == null) {
                menuBoxUI = Instantiate(menuBoxUIPrefab, parentContainer, false);
            }
            // A pooled box can carry state from its last use, so it is reset and recentred before
            // sizing; ResetValue also clears menuItemPlayClickEvent, so only the subscription made
            // at the end of this method is active.
            menuBoxUI.ResetValue();
            menuBoxUI.transform.localPosition = Vector3.zero;
            menuBoxUI.SetBoxSize(MIManager.CalculateSize(model.contentSize));

            // Only Light and Dark set a close-button colour; any other theme value leaves the
            // colour untouched.
            switch (model.colorTheme) {
                case HotspotColorTheme.Light:
                    menuBoxUI.SetCloseButtonColor(Color.white);
                    break;
                case HotspotColorTheme.Dark:
                    menuBoxUI.SetCloseButtonColor(Color.black);
                    break;
            }

            menuBoxUI.CloseRequestEvent += OnFeatureClose;
            menuBoxUI.SetShowCloseButton(!model.hideCloseButton);

            // Without a switcher the box is shown and hidden only through SetActive; a
            // MenuOnOffAnim switcher also receives the box's CanvasGroup.
            if (contentSwitcher != null) {
                contentSwitcher.SetContentBox(menuBoxUI.GetComponent<RectTransform>());
                if (contentSwitcher is MenuOnOffAnim) {
                    ((MenuOnOffAnim)contentSwitcher).SetContentBoxCanvasGroup(menuBoxUI.GetComponent<CanvasGroup>());
                }
            }

            //load paging slider UI first
            menuBoxUI.LoadPaging();

            // Processing works on the copy made in SetAdditionalData, and passing by ref lets
            // ProcessMenuList replace that list, which LoadMenu later consumes.
            MenuUtility.ProcessMenuList(ref this.menuItemDataList, this.menuDataModel);

            //import cache
            if (AppFeatureOption.FEATURE_SWITCH_KEEP_CACHE_MENUGRAPHIC) {
                // Collects each processed item's cover image URL so those graphics are kept in the
                // memory cache; it runs after processing so it covers the same list that is shown.
                CacheManager.SetKeepMemoryCache(menuItemDataList.Select((x) => {
                    return DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(x.coverImageMediaId, false);
                }).ToArray());
            }

            // Play clicks from any menu item are forwarded to MenuVideoItem_PlayClicked.
            menuBoxUI.menuItemPlayClickEvent += MenuVideoItem_PlayClicked;
        }
        protected override IEnumerator Load_Step_Async() {
            //common async load first
            IEnumerator parentCoroutine = base.Load_Step_Async();
            while (parentCoroutine.MoveNext()) {
                yield return parentCoroutine.Current;
            }

            //add all the item inside the menu list
            IEnumerator menuLoadCoroutine = menuBoxUI.LoadMenu(menuItemDataList);
            // Every step of LoadMenu is advanced here, but its yielded values are replaced by
            // null, so each inner wait costs exactly one frame.
            while (menuLoadCoroutine.MoveNext()) {
                yield return null;
            }

            if (!contentActivated) {
                //if activated during loading process, not turn off
                ActivateContent(false);
            }
        }

        #endregion

        
        #region ActivateContent
        /// <summary>
        /// On show the box is activated before the base call so it is live when the base code runs;
        /// on hide the base goes first and the box is switched off afterwards.
        /// </summary>
        public override void ActivateContent(bool show, bool immediate = false) {
            //SM turning on is triggered here
            if (show) {
                menuBoxUI.gameObject.SetActive(true);
            }
            base.ActivateContent(show, immediate);
            //SM turning off is triggered in HotspotOnOffAnimation class

            if (!show) {
                // Coroutines cannot start on an inactive GameObject, so an inactive hotspot
                // switches the box off at once.
                if (gameObject.activeInHierarchy) {

                    //does box off animation
                    StartCoroutine(WaitForContentSwitchOff());
                } else {
                    //not active, turn off box directly
                    if (menuBoxUI != null) menuBoxUI.gameObject.SetActive(false);
                }
            }
        }



        /// <summary>
        /// Starts loading the clicked scene and passes along the menu model's
        /// endSceneCommandOverride.
        /// </summary>
        private void MenuVideoItem_PlayClicked(int sceneId, bool streaming = false) {
            //play saved scene
            NavigationManager.StartLoadScene(sceneId, streaming, 0, true, true, this.menuDataModel.endSceneCommandOverride);
        }

        /// <summary>
        /// Waits one frame so the switcher can begin its off animation, then until isDoingAnim is
        /// false, then one more frame; the null check covers menuBoxUI being cleared by
        /// Unload_MenuBox during the wait.
        /// </summary>
        IEnumerator WaitForContentSwitchOff() {
            if (contentSwitcher == null) {
                if (menuBoxUI != null) menuBoxUI.gameObject.SetActive(false);
                yield break;
            }
            yield return null;

            yield return new WaitUntil(() => { return contentSwitcher.isDoingAnim == false; });
            yield return null;

            if (menuBoxUI != null) menuBoxUI.gameObject.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Items and paging are cleared while the box still exists, then the box is pooled, and
        /// base.Unload runs last.
        /// </summary>
        public override void Unload() {
            if (menuBoxUI != null) menuBoxUI.UnloadMenu();
            if (menuBoxUI != null) menuBoxUI.UnloadPaging();
            Unload_MenuBox();
            base.Unload();
        }

        protected void Unload_MenuBox() {
           if(menuBoxUI != null) {
                menuBoxUI.ResetValue();
                // Pooled under the same key used when retrieving it, and the field is nulled so
                // later calls skip the box.
                ObjectPoolSystem.AddToPooling("MediaInteractive_Hotspot_Menu_BoxUI", menuBoxUI.gameObject);
                menuBoxUI = null;
            }
        }
    }
}
