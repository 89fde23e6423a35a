/*
 * Runs the app with an app setting that turns on multi-hub mode and checks the project library
 * scene. It checks that the registered hubs are listed and one starts, and that a hub reopened
 * offline keeps its watermark. It also checks that hubs named in non-Latin letters keep separate
 * saved scene lists, and that a failed registration falls back to a saved hub list.
 * MultiHubSetting writes a copy of the bundled AppSetting.json into a new folder with
 * enableMultiHub switched on, and each test passes that file to AppSession. Some tests run two
 * sessions on one persistent folder: the first saves data, and the second starts from it with a
 * server file removed through the changeData hook.
 */
using System;
using System.IO;
using PanoramaVideoDemo;
using Xunit;

namespace Player360Tests
{
    // 05ProjectLibrary (multi-hub app setting): device registration, the hub list, a hub's start, the offline list.
    public class ProjectLibraryTests
    {
        private static string MultiHubSetting()
        {
            string file = Path.Combine(TestEngine.NewFolder("setting"), "AppSetting.json");
            // A plain text replace: it only takes effect if the bundled file spells the entry
            // exactly as "enableMultiHub": false, with one space.
            File.WriteAllText(file, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "AppSetting.json"))
                .Replace("\"enableMultiHub\": false", "\"enableMultiHub\": true"));
            return file;
        }

        [Fact]
        public void LibraryListsTheRegisteredHubsAndStartsTheChosenOne()
        {
            using (AppSession session = new AppSession(appSettingFile: MultiHubSetting()))
            {
                // Both hub buttons, each followed by its icon; the screen dump is the failure
                // message.
                Assert.True(session.RunUntilScreen("button [Sample Tour]\nimage Icon 16x16\nbutton [Second Hub]\nimage Icon 16x16"), session.Screen());
                string library = session.Screen();
                Assert.Contains("scene 05ProjectLibrary", library);
                Assert.Contains("text \"Choose a project\"", library);
                // A registration code is set once the device registered.
                Assert.False(string.IsNullOrEmpty(DataContainer.instance.registryData.registrationCode));

                Assert.Equal("clicked Sample Tour", session.Command("click Sample Tour"));
                session.Choose("Stream");
                Assert.True(session.RunUntilScreen("hotspot textBox \"Welcome\""), session.Screen());
                Assert.Contains("scene 20ImageScene", session.Screen());
                // The hub's scene list is saved under a name built from the hub name, its space
                // written as an underscore.
                Assert.True(File.Exists(Path.Combine(session.persistentDataPath, "SceneData", "SceneList_Sample_Tour.json")));
            }
        }

        // A fresh registration keeps the hub's saved settings: the trial watermark still shows when its API is down.
        [Fact]
        public void HubOpenedOfflineAfterARegistrationKeepsItsWatermark()
        {
            string persistent;
            using (AppSession first = new AppSession(appSettingFile: MultiHubSetting()))
            {
                Assert.True(first.RunUntilScreen("button [Second Hub]"), first.Screen());
                first.Command("click Second Hub");
                first.Choose("Download");
                // The first session downloads Second Hub, which saves its settings, among them the
                // trial watermark shown here as x12.
                Assert.True(first.RunUntilScreen("text \"made with PLAYER360\" x12"), first.Screen());
                persistent = first.persistentDataPath;
            }
            // The changeData argument edits the served data: without hub2's media.json the hub's
            // content request fails.
            using (AppSession second = new AppSession(persistent, data => File.Delete(Path.Combine(data, "hub2", "media.json")), MultiHubSetting()))
            {
                Assert.True(second.RunUntilScreen("button [Second Hub]"), second.Screen());
                second.Command("click Second Hub");
                Assert.True(second.RunUntilScreen("text \"No connection to the server: offline mode.\""), second.Screen());
                // Limit of 5 for the watermark once offline mode is shown.
                Assert.True(second.RunUntilScreen("text \"made with PLAYER360\" x12", 5), second.Screen());
            }
        }

        // Two hubs named in non-Latin letters only (one folder name "_" before) keep apart their saved scene lists.
        [Fact]
        public void HubsWithNonLatinNamesKeepTheirOwnSceneLists()
        {
            using (AppSession session = new AppSession(changeData: data =>
            {
                string file = Path.Combine(data, "device.json");
                // Both hub names in device.json become non-Latin text.
                File.WriteAllText(file, File.ReadAllText(file).Replace("Sample Tour", "東京").Replace("Second Hub", "大阪"));
            }, appSettingFile: MultiHubSetting()))
            {
                Assert.True(session.RunUntilScreen("button [大阪]"), session.Screen());
                session.Command("click 東京");
                Assert.True(session.RunUntilScreen("button [Download]"), session.Screen());
                Assert.Equal("clicked Back to hubs", session.Command("click Back to hubs"));
                Assert.True(session.RunUntilScreen("button [大阪]"), session.Screen());
                session.Command("click 大阪");
                // Start scene id 21 shows the second hub's own list was loaded.
                Assert.True(session.RunUntil(() => DataContainer.instance.sceneDataManager.GetStartSceneData(true)?.id == 21));
                // Exactly two scene list files; had both names given the same file name, there
                // would be one.
                Assert.Equal(2, Directory.GetFiles(Path.Combine(session.persistentDataPath, "SceneData"), "SceneList_*.json").Length);
            }
        }

        [Fact]
        public void FailedRegistrationShowsTheSavedHubsWithTheError()
        {
            string persistent = TestEngine.NewFolder("persistent");
            File.WriteAllText(Path.Combine(persistent, "HubList.json"), "{\"descriptionText1\": \"Saved projects\", \"descriptionText2\": \"\", \"hubList\": ["
                + "{\"hubName\": \"Saved Hub\", \"iconUrl\": \"\", \"apiSetting\": {\"apiUrl\": \"http://127.0.0.1:1\"}, \"hubSetting\": {\"gazeClickDelayMS\": 2000}}]}");
            // Deleting device.json in the served data makes registration fail; the library then
            // shows the saved list with the HTTP status line as text.
            using (AppSession session = new AppSession(persistent, data => File.Delete(Path.Combine(data, "device.json")), MultiHubSetting()))
            {
                Assert.True(session.RunUntilScreen("button [Saved Hub]"), session.Screen());
                string library = session.Screen();
                Assert.Contains("text \"Saved projects\"", library);
                Assert.Contains("text \"HTTP/1.1 500 Internal Server Error\"", library);
                // With no registration the code stays null.
                Assert.Null(DataContainer.instance.registryData.registrationCode);

                session.Command("click Saved Hub");
                Assert.True(session.RunUntilScreen("scene 10Prepare"), session.Screen());
                // Choosing the saved hub carries its apiUrl into the app setting.
                Assert.Equal("http://127.0.0.1:1", DataContainer.instance.appSetting.apiUrl);
            }
        }
    }
}
