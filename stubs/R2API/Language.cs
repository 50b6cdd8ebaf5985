// Stand-in for R2API: R2API.Language loading *.language JSON files ({"en": {"TOKEN": "text"}}) of a plug-in's folder into the game's Language.
using System.IO;
using Newtonsoft.Json.Linq;

namespace R2API
{
    public static partial class LanguageAPI
    {
        // Stand-in only: what R2API does for each plug-in folder when plug-ins load.
        public static void LoadFolder(string folder)
        {
            if (Directory.Exists(folder)) foreach (var f in Directory.GetFiles(folder, "*.language")) AddPath(f);
        }

        public static void AddPath(string path)
        {
            foreach (var lang in JObject.Parse(File.ReadAllText(path)).Properties())
                foreach (var token in ((JObject)lang.Value).Properties())
                    RoR2.Language.SetString(lang.Name == "strings" ? "en" : lang.Name, token.Name, (string)token.Value);
        }
    }
}
