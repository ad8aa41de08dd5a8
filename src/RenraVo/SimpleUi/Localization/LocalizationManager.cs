/*
 * instance returns the single manager kept by Singleton. The first getTranslationFor loads the
 * table named after the Application.systemLanguage value (for example
 * Resources/Localization/German) and keeps it for every later call, and the answer goes to the
 * callback before the method returns.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace RenraVo.SimpleUi.Localization {
    // Translations for the system language from Resources/Localization/<Language> (a JSON object of text to translation);
    // texts without an entry stay as they are.
    public class LocalizationManager : MonoBehaviour {
        private Dictionary<string, string> translations;

        public static LocalizationManager instance(bool createIfNull = true) {
            return Singleton.instance<LocalizationManager>(createIfNull);
        }

        public void getTranslationFor(string text, Action<string> onTranslation) {
            // Loaded once; a language change after this is not picked up.
            if (translations == null) translations = load(Application.systemLanguage.ToString());
            string t;
            // A null text is passed on as null.
            onTranslation(text != null && translations.TryGetValue(text, out t) ? t : text);
        }

        private static Dictionary<string, string> load(string language) {
            var asset = Resources.Load<TextAsset>("Localization/" + language);
            // Without a file the table is empty and every text comes back unchanged; the empty
            // table is kept, so the file is not looked for again.
            if (asset == null) return new Dictionary<string, string>();
            // A null result from the JSON reader also becomes an empty table.
            return IO.newDefaultJsonReader().Read<Dictionary<string, string>>(asset.text) ?? new Dictionary<string, string>();
        }
    }
}
