/*
 * Registers a language list and two localization tables as resources under "Localization/…" and
 * checks LocalizeReader lookups before and after SwitchLanguage. Table builds each
 * LocalizationAsset from a base JSON text and an optional single extra table with its header.
 */
using System.Collections.Generic;
using GalvaRio;
using GalvaRio.Localization;
using UnityEngine;
using Xunit;

namespace Player360Tests.Library
{
    public class LocalizationTests
    {
        // J12: the first listed language is the default; a key missing in the used language comes from the default, else the key itself.
        [Fact]
        public void LookupFallsBackToDefaultLanguageThenKey()
        {
            TestEngine.Start();
            LocalizationAvailableList list = ScriptableObject.CreateInstance<LocalizationAvailableList>();
            list.availableLanCodeList = new List<string> { "de-DE", "en-US" };
            Host.RegisterResource("Localization/LocalizationList", list);
            // Only de-DE has "Hello" and the "Menu" table, so en-US lookups for them must fall
            // back to de-DE.
            Host.RegisterResource("Localization/de-DE", Table("{\"OK\":\"OK\",\"Hello\":\"Hallo {0}\"}", "{\"Title\":\"Bibliothek\"}"));
            Host.RegisterResource("Localization/en-US", Table("{\"OK\":\"Okay\"}", null));

            // Before any switch, "OK" maps to "OK" and not "Okay", which shows that de-DE, the
            // first listed language, is in use.
            Assert.Equal("OK", LocalizeReader.GetString("OK"));
            LocalizeReader.SwitchLanguage("en-US");
            Assert.Equal("Okay", LocalizeReader.GetString("OK"));
            // The format text comes from de-DE, and "Ana" fills its {0}.
            Assert.Equal("Hallo Ana", LocalizeReader.GetString("Hello", "Ana"));
            Assert.Equal("Bibliothek", LocalizeReader.GetStringExtra("Menu", "Title"));
            Assert.Equal("Missing", LocalizeReader.GetString("Missing"));
        }

        /// <summary>
        /// extraText and extraTextHeader are parallel one-element arrays, with the header naming
        /// the table. A null menuJson leaves both unset.
        /// </summary>
        private static LocalizationAsset Table(string baseJson, string menuJson)
        {
            LocalizationAsset asset = ScriptableObject.CreateInstance<LocalizationAsset>();
            asset.baseText = new TextAsset(baseJson);
            if (menuJson != null)
            {
                asset.extraText = new[] { new TextAsset(menuJson) };
                asset.extraTextHeader = new[] { "Menu" };
            }
            return asset;
        }
    }
}
