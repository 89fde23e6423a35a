/*
 * Initialize sets the ready flag and logs the current state. Each Log call writes a line only
 * while IsEnabled holds.
 */
using UnityEngine;

namespace PanoramaVideoDemo.Analytics
{
    // stands for the Google Analytics wrapper: each event is logged when the user setting allows analytics
    public static class AppAnalytic
    {
        private static bool initialized = false;

        public static void Initialize()
        {
            initialized = true;
            Debug.Log("AppAnalytic.Initialize() analytics initialized, enabled=" + IsEnabled());
        }

        public static void LogScene(string screenName)
        {
            if (IsEnabled())
            {
                Debug.Log("AppAnalytic.LogScene() screen=" + screenName);
            }
        }

        public static void LogMediaInteractive(string type, string action, string label, int value)
        {
            if (IsEnabled())
            {
                Debug.Log($"AppAnalytic.LogMediaInteractive() category={type}, action={action}, label={label}, value={value}");
            }
        }

        private static bool IsEnabled()
        {
            // Both conditions must hold: nothing logs before Initialize, and the user setting is
            // read on every call, so a toggle change applies to the next event.
            return initialized && DataContainer.instance.userSettingData.enableGoogleAnalytic;
        }
    }
}
