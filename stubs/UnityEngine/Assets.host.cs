// Stand-in for Unity: lets the host find a game asset's address by its file name.
using System.IO;
using System.Linq;

namespace UnityEngine.AddressableAssets
{
    public static partial class Addressables
    {
        public static string FindAddress(string fileName) => AssetData.Content.Keys.FirstOrDefault(k => k == fileName || Path.GetFileNameWithoutExtension(k) == fileName);
    }
}

namespace UnityEngine
{
    internal partial class AssetData
    {
        internal System.Collections.Generic.IEnumerable<string> Keys => raw.Keys;
    }
}
