/*
 * Gives static access to localized strings through a lazily created single instance. That instance
 * holds two LocalizeTableContainer tables, one for the default language and one for the language
 * in use. A lookup tries the language in use first. If the result equals the key, which is how a
 * container signals a miss, it falls back to the default table. SwitchLanguage and
 * SwitchToDefaultLanguage replace only the table in use.
 */
using GalvaRio.IO;
using GalvaRio.Localization;
using UnityEngine;
using System.Globalization;

namespace GalvaRio
{
    public class LocalizeReader
    {
        static string DEFAULT_COUNTRY_CODE = "en-US";
        LocalizeTableContainer defaultLanguageContainer;
        LocalizeTableContainer usedLanguageContainer;
        static LocalizeReader _instance;

        private LocalizeReader()
        {
            // The callback makes the list's first code the default; the container below is then
            // created from whatever value the field holds at that point.
            new ResourceLoader<LocalizationAvailableList>(GalvaRioUtility.UnityPathCombiner("Localization", "LocalizationList"), (result) =>
            {
                if (result != null && result.availableLanCodeList.Count > 0)
                {
                    DEFAULT_COUNTRY_CODE = result.availableLanCodeList[0];
                }
            });
            defaultLanguageContainer = new LocalizeTableContainer(DEFAULT_COUNTRY_CODE);
            usedLanguageContainer = defaultLanguageContainer;
        }

        static LocalizeReader instance
        {
            get
            {
                if (_instance == null)
                {
                    Debug.LogWarning("Localization not initialized. Will use DEFAULT_COUNTRY_CODE to init.");
                    _instance = new LocalizeReader();
                }

                return _instance;
            }
        }

        public static void SwitchToDefaultLanguage()
        {
            // Each switch creates a fresh table; defaultLanguageContainer stays the one built when
            // the instance was created.
            instance.usedLanguageContainer = new LocalizeTableContainer(DEFAULT_COUNTRY_CODE);
        }

        public static void SwitchLanguage(string _countryCode)
        {
            instance.usedLanguageContainer = new LocalizeTableContainer(_countryCode);
        }

        public static CultureInfo GetCultureInfo()
        {
            return new CultureInfo(instance.usedLanguageContainer.countryCode);
        }

        public static string GetString(string key, params string[] args)
        {
            string result = instance.usedLanguageContainer.GetString(key, args);
            // For example, a key missing from the table in use comes back as the key itself, so
            // the default table is asked instead.
            if (!result.Equals(key))
            {
                return result;
            }
            return instance.defaultLanguageContainer.GetString(key, args);
        }

        public static string GetStringExtra(string groupName, string key, params string[] args)
        {
            string result = instance.usedLanguageContainer.GetStringExtra(groupName, key, args);
            if (!result.Equals(key))
            {
                return result;
            }
            return instance.defaultLanguageContainer.GetStringExtra(groupName, key, args);
        }
    }
}
