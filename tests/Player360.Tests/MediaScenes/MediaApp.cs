using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Player360Tests
{
    // The app from the README's start, past the prepare dialog's choice, with the sample data changed first if asked.
    internal static class MediaApp
    {
        public static AppSession Start(Action<JObject> changeMedia = null, string choice = "Stream", Action<string> changeData = null)
        {
            // Data and media are changed before the choice is made.
            return new AppSession(changeData: changeData, changeMedia: changeMedia).Choose(choice);
        }

        // River (3) as the start scene, its side clip not opening by itself (it would pause the video)
        public static void River(JObject media)
        {
            media["startMedia"] = 3;
            // The marker of the third hotspot, at index 2.
            AppSession.Scene(media, 3)["hotspots"][2]["marker"]["autoplay"] = false;
        }

        // the player's line on the screen: "player 1.2/6.0s playing"
        public static string Player(AppSession s)
        {
            // This gives an empty string rather than null when there is no player line, so string
            // asserts don't throw.
            return s.Screen().Split('\n').FirstOrDefault(l => l.StartsWith("player ")) ?? string.Empty;
        }

        // a tap on the view, looking down where no hotspot or menu is
        public static void Tap(AppSession s)
        {
            s.Command("head 0 -60");
            // A drag of 0 0 moves nothing, so it acts as a tap.
            s.Command("drag 0 0");
        }

        public static int WatchCount(AppSession s, int sceneId)
        {
            // This throws if the scene has no saved data file yet.
            return (int)JObject.Parse(File.ReadAllText(Path.Combine(s.persistentDataPath, "SceneData", "Scene_" + sceneId + "_True.json")))["watchCount"];
        }
    }
}
