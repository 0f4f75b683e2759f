// Small working replacement of the SmartLocalization library: the texts of the English language
// file, Resources/Language.en.json beside the program, by key.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace SmartLocalization
{
    public class LanguageManager
    {
        static LanguageManager instance;

        public static LanguageManager Instance
        {
            get { return instance ?? (instance = new LanguageManager()); }
        }

        readonly Dictionary<string, string> texts;

        LanguageManager()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "Language.en.json");
            texts = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file));
        }

        // The key's text, or null for a key the language file lacks.
        public string GetTextValue(string key)
        {
            return key != null && texts.TryGetValue(key, out var text) ? text : null;
        }
    }
}
