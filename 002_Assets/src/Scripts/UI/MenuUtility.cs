/*
 * Static menu helpers: one decides whether a scene may appear, and the other trims and orders the
 * entry list before items are built.
 */
using System.Collections.Generic;
using GalvaRio;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Service;
using UnityEngine;

namespace PanoramaVideoDemo.Menu
{
    public static class MenuUtility
    {

        /// <summary>
        /// Null gives false, and a playable scene marked downloaded gives true. Any other scene
        /// gives true only when online, so offline menus list only downloaded playable scenes.
        /// </summary>
        public static bool IsMenuItemAvailable(SceneDataModel sdm)
        {
            if (sdm == null)
            {
                return false;
            }
            else
            {
                if (DataContainer.instance.sceneDataManager.IsScenePlayable(sdm) && sdm.userDownloaded)
                {
                    return true;
                }
                else
                {
                    if (DataContainer.instance.offlineMode)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Works in a fixed order: drop watched scenes, shuffle, then cut to menuMaxEntry, so the
        /// cut keeps a random subset. For example, 5 ids with 2 watched leave 3, and a limit of 2
        /// keeps the first 2 after shuffling. A menuMaxEntry of 0 or less means no limit.
        /// </summary>
        public static void ProcessMenuList<T>(ref List<T> menuItemDataList, SceneMenuDataModel menuDataModel)
        {
            //check if no entry
            if (menuDataModel.richMenuArray.Length <= 0 && menuDataModel.menuArray.Length <= 0)
            {
                // The check looks at the model's arrays, not at the list passed in.
                return;
            }

            Debug.Log("MenuUtility.ProcessMenuList(): start sorting menu list. menu entry at this point: " + menuItemDataList.EnumerableToString(false));

            //hide watched scene
            if (menuDataModel.menuHideWatched)
            {
                int currentCheckedId = 0;
                //backwards loop since each remove shifts the entries after it

                for (int i = menuItemDataList.Count - 1; i >= 0; i--)
                {
                    //get menu id
                    currentCheckedId = menuItemDataList[i] is MenuElementItemDataModel item ? item.targetSceneEntry.targetSceneId : (int)(object)menuItemDataList[i];
                    // T must be MenuElementItemDataModel or int, because any other type throws
                    // InvalidCastException on the unboxing cast. A missing scene, or one with a
                    // watchCount of 0 or less, stays in the list.
                    var checkModel = DataContainer.instance.sceneDataManager.GetSceneData(currentCheckedId);

                    //check if menu is watched. remove watched.
                    if (checkModel == null
                        || checkModel.watchCount <= 0)
                    {
                        continue;
                    }
                    else
                    {
                        menuItemDataList.RemoveAt(i);
                    }
                }

                Debug.Log("MenuUtility.ProcessMenuList(): hide watched scene enabled. menu entry remains:" + menuItemDataList.EnumerableToString(false));
            }

            //randomize menu
            if (menuDataModel.isMenuRandom && menuItemDataList.Count > 1)
            {
                Debug.Log("MenuUtility.ProcessMenuList(): randomize menu enabled.");
                GalvaRioUtility.RandomizeList(menuItemDataList);
            }

            //limit menu count
            if (menuDataModel.menuMaxEntry > 0 && menuItemDataList.Count > menuDataModel.menuMaxEntry)
            {
                // GetRange returns a new list, which is why the parameter is ref.
                menuItemDataList = menuItemDataList.GetRange(0, menuDataModel.menuMaxEntry);
                Debug.Log("MenuUtility.ProcessMenuList(): menu limit count enabled. menu entry remains:" + menuItemDataList.EnumerableToString(false));
            }

        }


    }
}
