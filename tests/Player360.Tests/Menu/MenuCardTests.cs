/*
 * Checks the Lobby menu's cards: download, stream, play, delete, update and cancel, hub settings
 * that hide cards and buttons, and download errors. MenuApp holds the shared steps. Lobby builds
 * an AppSession, answers the start dialog when given a choice, and waits for the Lobby to open and
 * its card list to become interactable. It then turns the head toward the cards. Click checks that
 * a click landed and runs until its effect, and Download goes through Downloading to Downloaded.
 * Tests read card state from MenuMediaItem.currentStatus, scene state from DataContainer's scene
 * data manager, and the visible card from the screen dump.
 */
using System;
using System.Linq;
using GalvaRio.Network;
using Newtonsoft.Json.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Menu;
using PanoramaVideoDemo.Model;
using Xunit;
using Status = PanoramaVideoDemo.Menu.MenuMediaItem.MenuMediaItemStatus;

namespace Player360Tests
{
    // The Lobby's menu (River 3, Canyon 4, Forest 5): the host's click takes the first card's button, River's.
    public static class MenuApp
    {
        // The app from its start to the open Lobby, the start scene downloaded or streamed (startChoice null: no start dialog).
        public static AppSession Lobby(string startChoice, Action<JObject> changeMedia = null, string persistentDataPath = null, int port = 0)
        {
            // persistentDataPath and port let a later session start from an earlier one's saved
            // data and server, as in UpdateDownloadsTheNewVersion.
            AppSession s = new AppSession(persistentDataPath, port: port, changeMedia: changeMedia);
            // Left null where no dialog comes: with data already downloaded, or with streaming
            // turned off.
            if (startChoice != null)
            {
                s.Choose(startChoice);
            }
            // A current scene alone is not enough; it must also report itself open.
            Assert.True(s.RunUntil(() => MediaSceneScriptBase.currentScene != null && MediaSceneScriptBase.currentScene.isOpen));
            // Waiting for the list's CanvasGroup to be interactable keeps clicks from arriving
            // before the cards take them.
            Assert.True(s.RunUntil(() => UnityEngine.Object.FindObjectOfType<MenuMediaListManager>().GetComponent<UnityEngine.CanvasGroup>().interactable));
            // Turns the view to 0, -30 so the host's click reaches the menu cards.
            s.Command("head 0 -30");
            return s;
        }

        // Clicks once, then runs until the click has its effect.
        public static void Click(AppSession s, string label, Func<bool> done)
        {
            // The command answers "clicked <label>" when the click found its target; the label
            // also names the failing click in the RunUntil message.
            Assert.Equal("clicked " + label, s.Command("click " + label));
            Assert.True(s.RunUntil(done), "click " + label);
        }

        public static MenuMediaItem[] Cards()
        {
            return UnityEngine.Object.FindObjectOfType<MenuMediaListManager>().GetComponentsInChildren<MenuMediaItem>();
        }

        public static MenuMediaItem Card(string title)
        {
            // First throws if no card has that name, e.g. a scene left out by the menu rules.
            return Cards().First(c => c.name == title);
        }

        public static SceneDataModel Scene(int id)
        {
            return DataContainer.instance.sceneDataManager.GetSceneData(id);
        }

        public static bool Cached(int sceneId)
        {
            // Only the main URL of the scene's media source is checked in the cache, not every
            // file of the scene.
            return CacheManager.IsFileCached(DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(Scene(sceneId).mediaSourceId));
        }

        public static void Download(AppSession s, MenuMediaItem card)
        {
            // Waits for Downloading first, so the click is known to have started the download
            // before waiting for Downloaded.
            Click(s, "Download", () => card.currentStatus == Status.Downloading);
            Assert.True(s.RunUntil(() => card.currentStatus == Status.Downloaded));
        }
    }

    public class MenuCardTests
    {
        [Fact]
        public void DownloadMakesTheScenePlayable()
        {
            using AppSession s = MenuApp.Lobby("Download");
            MenuMediaItem river = MenuApp.Card("River");
            // The screen is read only once River's status is NotDownloaded.
            Assert.True(s.RunUntil(() => river.currentStatus == Status.NotDownloaded));
            // The card in dump order: background image, size, Download and Stream buttons, title,
            // start of the description.
            Assert.Contains("image Background 32x16\ntext \"1 MB\"\nbutton [Download]\nbutton [Stream]\ntext \"River\"\ntext \"A mono 360 video", s.Screen());

            MenuApp.Click(s, "Download", () => river.currentStatus == Status.Downloading);
            // Right after the click the card shows 0 % and a Cancel button in place of Download
            // and Stream.
            Assert.Contains("text \"0%\"\nbutton [Cancel]\ntext \"0 / \"", s.Screen());
            Assert.True(s.RunUntilScreen("text \"100%\"\nbutton [Cancel]\ntext \"1 / \""));
            Assert.True(s.RunUntil(() => river.currentStatus == Status.Downloaded));

            Assert.Contains("button [Delete]\nbutton [Play]\ntext \"River\"", s.Screen());
            // Scene 3, River, must be playable, marked user-downloaded and cached, all three.
            Assert.True(DataContainer.instance.sceneDataManager.IsScenePlayable(MenuApp.Scene(3)) && MenuApp.Scene(3).userDownloaded && MenuApp.Cached(3));
        }

        [Fact]
        public void StreamStartsTheSceneWithTheMenuEndCommand()
        {
            using AppSession s = MenuApp.Lobby("Stream", media => media["media"][0]["endActionOverride"] = 5);
            MenuApp.Click(s, "Stream", () => s.Screen().StartsWith("scene 30VideoScene"));

            Assert.Equal(3, DataContainer.instance.selectedSceneId);
            Assert.True(DataContainer.instance.selectedSceneStreaming);
            Assert.Equal(CommandType.forward, DataContainer.instance.endSceneCommandOverride.type);
            Assert.Equal(5, DataContainer.instance.endSceneCommandOverride.parameters.targetSceneEntry.targetSceneId);
            // Streaming leaves River's main file out of the cache.
            Assert.False(MenuApp.Cached(3));
        }

        // "download all media at start" (the hub's default, taken on the first start): every menu scene is downloaded with the
        // start scene and its card plays it from the device.
        [Fact]
        public void PlayStartsASceneDownloadedAtStart()
        {
            using AppSession s = MenuApp.Lobby("Download", media => media["optionAutoDownload"] = true);
            // Every card reaches Downloaded without any card click.
            Assert.True(s.RunUntil(() => MenuApp.Cards().All(c => c.currentStatus == Status.Downloaded)));
            Assert.True(new[] { 3, 4, 5 }.All(id => MenuApp.Scene(id).userDownloaded));

            MenuApp.Click(s, "Play", () => s.Screen().StartsWith("scene 30VideoScene"));
            Assert.Equal(3, DataContainer.instance.selectedSceneId);
            Assert.False(DataContainer.instance.selectedSceneStreaming);
            // The player line ending in "/6.0s playing" confirms the video plays.
            Assert.True(s.RunUntilScreen("/6.0s playing"));
        }

        [Fact]
        public void DeleteRemovesOnlyTheFilesNoOtherDownloadedSceneUses()
        {
            using AppSession s = MenuApp.Lobby("Download");
            MenuMediaItem river = MenuApp.Card("River");
            MenuApp.Download(s, river);

            MenuApp.Click(s, "Delete", () => river.currentStatus == Status.NotDownloaded);
            Assert.Contains("button [Download]\nbutton [Stream]\ntext \"River\"", s.Screen());
            Assert.False(MenuApp.Cached(3) || MenuApp.Scene(3).userDownloaded);
            // Scene 1, downloaded with the start choice, must keep its file and stay playable.
            Assert.True(MenuApp.Cached(1) && DataContainer.instance.sceneDataManager.IsScenePlayable(MenuApp.Scene(1)));
        }

        // The server has a new version of a downloaded scene (another, not yet downloaded file): its card offers the update,
        // which replaces the scene's media.
        [Fact]
        public void UpdateDownloadsTheNewVersion()
        {
            // The first session downloads River and records its old main URL, data path and port,
            // so the second session starts from the same data and server.
            string oldVideo, persistentDataPath;
            int port;
            using (AppSession first = MenuApp.Lobby("Download"))
            {
                MenuApp.Download(first, MenuApp.Card("River"));
                oldVideo = DataContainer.instance.sceneDataManager.GetMediaSourceMainUrl(MenuApp.Scene(3).mediaSourceId);
                first.Command("wait 1");
                persistentDataPath = first.persistentDataPath;
                port = first.port;
            }

            using AppSession s = MenuApp.Lobby(null, media =>
            {
                // media[2] is River here. Raising updated by 100 marks a newer version; the raw
                // quality points at a file not yet cached, and every other quality is emptied.
                JToken river = media["media"][2];
                river["updated"] = (long)river["updated"] + 100;
                foreach (JProperty quality in river["source"])
                {
                    quality.Value = quality.Name == "raw" ? "{host}/media/hub-901.png" : "";
                }
            }, persistentDataPath, port);
            MenuMediaItem card = MenuApp.Card("River");
            Assert.True(s.RunUntil(() => card.currentStatus == Status.NeedUpdate));
            Assert.Contains("button [Update]\nbutton [Stream]\ntext \"River\"", s.Screen());

            MenuApp.Click(s, "Update", () => card.currentStatus == Status.Downloading);
            Assert.True(s.RunUntil(() => card.currentStatus == Status.Downloaded));
            // After the update the new file is cached and the old main URL is not.
            Assert.True(MenuApp.Cached(3) && !CacheManager.IsFileCached(oldVideo));
        }

        // Cancel at 100 %, just before the download would complete: the card stays "not downloaded".
        [Fact]
        public void CancelStopsTheDownload()
        {
            using AppSession s = MenuApp.Lobby("Download");
            MenuMediaItem river = MenuApp.Card("River");
            MenuApp.Click(s, "Download", () => river.currentStatus == Status.Downloading);
            Assert.True(s.RunUntilScreen("text \"100%\""));

            // A fixed one-second wait, not RunUntil, so a download that still completed after
            // Cancel would show up as Downloaded.
            Assert.Equal("clicked Cancel", s.Command("click Cancel"));
            s.Command("wait 1");
            Assert.Equal(Status.NotDownloaded, river.currentStatus);
            // Neither a running download nor the userDownloaded flag may remain for scene 3.
            Assert.False(DataContainer.instance.sceneDataManager.IsSceneDownloading(3) || MenuApp.Scene(3).userDownloaded);
            Assert.Contains("button [Download]\nbutton [Stream]\ntext \"River\"", s.Screen());
        }

        // The menu goes with its scene: its cards are pooled ("MenuCard") and the Lobby's menu takes them again on return.
        [Fact]
        public void MenuCardsArePooledWithTheSceneAndReused()
        {
            using AppSession s = MenuApp.Lobby("Stream");
            // References to the Lobby's cards, kept to compare with the cards after the return.
            MenuMediaItem[] before = MenuApp.Cards();
            MenuApp.Click(s, "Stream", () => s.Screen().StartsWith("scene 30VideoScene"));
            // Unity's != null is false for destroyed objects, so this shows the old cards still
            // exist but are inactive.
            Assert.True(before.All(c => c != null && !c.gameObject.activeInHierarchy));

            MenuApp.Click(s, "home", () => s.Screen().StartsWith("scene 20ImageScene"));
            Assert.True(s.RunUntil(() => MediaSceneScriptBase.currentScene.isOpen));
            // The same three titles in the same order as before leaving.
            Assert.Equal(new[] { "River", "Canyon", "Forest" }, MenuApp.Cards().Select(c => c.name));
            // Assert.Subset takes the superset first: every card now shown is one of the earlier
            // objects.
            Assert.Subset(before.ToHashSet(), MenuApp.Cards().ToHashSet());
        }
    }

    public class MenuRuleTests
    {
        // The Lobby itself (watched, it is on screen) is hidden; of the other three at most two are shown, in random order.
        [Fact]
        public void MenuHidesWatchedScenesAndKeepsAtMostMaxEntries()
        {
            using AppSession s = MenuApp.Lobby("Stream", media =>
            {
                // media[0] is the Lobby; its menu gets the items 1, 2, 3 and 5.
                JToken lobby = media["media"][0];
                lobby["menu"]["items"] = new JArray(1, 2, 3, 5);
                lobby["hideItemsAfterPlay"] = true;
                lobby["maxItems"] = 2;
                lobby["randomOrder"] = true;
            });
            string[] titles = MenuApp.Cards().Select(c => c.name).ToArray();
            // maxItems caps the list at two; with random order only membership can be checked.
            Assert.Equal(2, titles.Length);
            // The allowed titles leave out the Lobby's own card.
            Assert.Subset(new[] { "Gallery", "River", "Forest" }.ToHashSet(), titles.ToHashSet());
        }

        // Streaming off: no stream button and no start dialog; showDelete off: a downloaded card has no delete button.
        [Fact]
        public void StreamAndDeleteButtonsFollowTheHubSettings()
        {
            using AppSession s = MenuApp.Lobby(null, media =>
            {
                media["enableStreaming"] = false;
                media["optionShowDelete"] = false;
            });
            MenuMediaItem river = MenuApp.Card("River");
            // The screen is checked once the card has its NotDownloaded buttons.
            Assert.True(s.RunUntil(() => river.currentStatus == Status.NotDownloaded));
            Assert.DoesNotContain("[Stream]", s.Screen());

            MenuApp.Download(s, river);
            // With showDelete off, Play comes straight before the title.
            Assert.Contains("button [Play]\ntext \"River\"", s.Screen());
            Assert.DoesNotContain("[Delete]", s.Screen());
        }
    }

    public class MenuCardErrorTests
    {
        // Too little free storage for the scene (error 1; here the scene still needs 1e9 MB): the user reads the message,
        // the server gets the report.
        [Fact]
        public void StorageFullIsShownAndReported()
        {
            using AppSession s = MenuApp.Lobby("Stream");
            MenuMediaItem river = MenuApp.Card("River");
            Assert.True(s.RunUntil(() => river.currentStatus == Status.NotDownloaded));
            // Set after the card reaches NotDownloaded, so the huge size is in place when Download
            // is clicked.
            MenuApp.Scene(3).notDownloadedSize = 1e9f;

            MenuApp.Click(s, "Download", () => river.currentStatus == Status.Downloading);
            Assert.True(s.RunUntilScreen("There is not enough free storage on this device."));
            // After the message the card goes back to NotDownloaded and nothing is cached.
            Assert.True(s.RunUntil(() => river.currentStatus == Status.NotDownloaded));
            Assert.False(MenuApp.Cached(3));
            // The report carries the error code as a quoted string.
            Assert.True(s.RunUntil(() => s.Reports().Contains("\"errorCode\":\"1\"")));
        }

        // A file of the scene is missing on the server (error 203): reported, the card offers the download again.
        [Fact]
        public void FailedDownloadIsReportedAndTheCardResets()
        {
            using AppSession s = MenuApp.Lobby("Stream", media =>
            {
                // Every quality of River points at a file name the server does not have.
                foreach (JProperty quality in media["media"][2]["source"])
                {
                    quality.Value = quality.Value.ToString().Replace("video-103", "missing-103");
                }
            });
            MenuMediaItem river = MenuApp.Card("River");
            Assert.True(s.RunUntil(() => river.currentStatus == Status.NotDownloaded));

            MenuApp.Click(s, "Download", () => river.currentStatus == Status.Downloading);
            Assert.True(s.RunUntil(() => river.currentStatus == Status.NotDownloaded));
            Assert.False(DataContainer.instance.sceneDataManager.IsScenePlayable(MenuApp.Scene(3)) || MenuApp.Scene(3).userDownloaded);
            Assert.True(s.RunUntil(() => s.Reports().Contains("\"errorCode\":\"203\"")));
            // The report names the reporting component and the media id.
            Assert.Contains("MenuMediaItem media id=3", s.Reports());
        }
    }
}
