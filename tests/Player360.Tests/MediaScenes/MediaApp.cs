using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Player360Tests
{
    // The app from the README's start, past the prepare dialog's choice, with the sample data changed first if asked.
    internal static class MediaApp
    {
        public static AppSession Start(Action<string> changeData = null, string choice = "Stream")
        {
            AppSession s = new AppSession(changeData: changeData);
            Assert.True(s.RunUntilScreen("button [" + choice + "]\n", 60));
            s.Command("click " + choice);
            return s;
        }

        // media.json with each (from, to) pair replaced
        public static Action<string> Media(params string[] pairs)
        {
            return folder =>
            {
                string file = Path.Combine(folder, "media.json");
                string text = File.ReadAllText(file);
                for (int i = 0; i < pairs.Length; i += 2)
                {
                    Assert.Contains(pairs[i], text);
                    text = text.Replace(pairs[i], pairs[i + 1]);
                }
                File.WriteAllText(file, text);
            };
        }

        public static Action<string> StartAt(int sceneId, params string[] pairs)
        {
            return Media(new[] { "\"startMedia\": 1", "\"startMedia\": " + sceneId }.Concat(pairs).ToArray());
        }

        // the player's line on the screen: "player 1.2/6.0s playing"
        public static string Player(AppSession s)
        {
            return s.Screen().Split('\n').FirstOrDefault(l => l.StartsWith("player ")) ?? string.Empty;
        }

        // a tap on the view, looking down where no hotspot or menu is
        public static void Tap(AppSession s)
        {
            s.Command("head 0 -60");
            s.Command("drag 0 0");
        }

        public static int WatchCount(AppSession s, int sceneId)
        {
            return (int)JObject.Parse(File.ReadAllText(Path.Combine(s.persistentDataPath, "SceneData", "Scene_" + sceneId + "_True.json")))["watchCount"];
        }
    }
}
