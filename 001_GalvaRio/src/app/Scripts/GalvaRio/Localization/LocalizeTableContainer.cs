/*
 * Keeps one language's strings. The constructor starts loading the LocalizationAsset for the
 * country code, and the callback fills a base table and named extra tables parsed from JSON.
 * GetString and GetStringExtra look up a key and format it with any arguments. On a miss they log
 * an error and return the key itself, which LocalizeReader uses to detect that it should fall
 * back.
 */
using System.Collections.Generic;
using GalvaRio.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace GalvaRio.Localization
{
    public class LocalizeTableContainer
    {
        Dictionary<string, string> localizationBaseAsset;

        Dictionary<string, Dictionary<string, string>> extraLocalizationAsset;

        public string countryCode { get; private set; }

        public LocalizeTableContainer(string _countryCode)
        {
            countryCode = _countryCode;
            // Starts empty so that GetString works before loading completes, returning the key
            // until the table is filled.
            localizationBaseAsset = new Dictionary<string, string>();
            new ResourceLoader<LocalizationAsset>(GalvaRioUtility.UnityPathCombiner("Localization", countryCode), LoadStringFinish);
        }

        private void LoadStringFinish(LocalizationAsset asset)
        {
            if (asset == null)
            {
                Debug.LogError("LocalizeTableContainer Load String table failed!! countryCode=" + countryCode);
                return;
            }

            string jsonStr = asset.baseText.text;
            // Replaces the empty table; the JSON must be a flat object mapping string keys to
            // string values.
            localizationBaseAsset = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonStr);

            if (asset.extraText != null && asset.extraText.Length > 0)
            {
                // Stays null when the asset has no extra texts, and GetStringExtra treats that as
                // an unknown group.
                extraLocalizationAsset = new Dictionary<string, Dictionary<string, string>>();
                for (int i = 0; i < asset.extraText.Length; i++)
                {
                    string ejsonStr = asset.extraText[i].text;
                    // extraTextHeader needs an entry for every extra text; a missing header
                    // throws, and so does a repeated one, because Add rejects duplicate keys.
                    extraLocalizationAsset.Add(asset.extraTextHeader[i], JsonConvert.DeserializeObject<Dictionary<string, string>>(ejsonStr));
                }
            }

            Debug.Log("LocalizeTableContainer String table created. countryCode=" + countryCode);
        }

        public string GetString(string key, params string[] args)
        {
            if (localizationBaseAsset.ContainsKey(key))
            {
                if (args == null || args.Length <= 0)
                {
                    return localizationBaseAsset[key];
                }
                else
                {
                    // For example, the entry "Level {0}" with args ["3"] returns "Level 3".
                    return string.Format(localizationBaseAsset[key], args);
                }
            }
            else
            {
                Debug.LogError("LocalizeTableContainer GetString key not found. code=" + countryCode + " key=" + key);
                return key;
            }
        }

        public string GetStringExtra(string groupName, string key, params string[] args)
        {
            // An unknown group returns the key, just as an unknown key does, so callers cannot
            // tell the two cases apart.
            if (extraLocalizationAsset == null || !extraLocalizationAsset.ContainsKey(groupName))
            {
                Debug.LogError("LocalizeTableContainer GetStringExtra groupName not found. code=" + countryCode + " groupName=" + groupName);
                return key;
            }
            if (extraLocalizationAsset[groupName].ContainsKey(key))
            {
                if (args == null || args.Length <= 0)
                {
                    return extraLocalizationAsset[groupName][key];
                }
                else
                {
                    return string.Format(extraLocalizationAsset[groupName][key], args);
                }
            }
            else
            {
                Debug.LogError("LocalizeTableContainer GetStringExtra key not found. code=" + countryCode + " key=" + key + " group=" + groupName);
                return key;
            }
        }
    }
}
