// Stand-in for Risk of Rain 2: Language token tables per language ("en" default) with formatted lookups.
using System.Collections.Generic;

namespace RoR2
{
    public partial class Language
    {
        static readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        public static string currentLanguageName = "en";

        public static string GetString(string token) => GetString(token, currentLanguageName);
        public static string GetString(string token, string language)
        {
            if (token == null) return null;
            if (tables.TryGetValue(language, out var t) && t.TryGetValue(token, out var s)) return s;
            if (language != "en" && tables.TryGetValue("en", out t) && t.TryGetValue(token, out s)) return s;
            return token;
        }
        public static string GetStringFormatted(string token, params object[] args)
        {
            var fmt = GetString(token);
            try { return string.Format(fmt, args); } catch (System.FormatException) { return fmt; }
        }

        // Stand-in only: sets a token's text (R2API language loader, game content data).
        public static void SetString(string token, string text) => SetString("en", token, text);
        public static void SetString(string language, string token, string text)
        {
            if (!tables.TryGetValue(language, out var t)) tables[language] = t = new Dictionary<string, string>();
            t[token] = text;
        }
    }
}
