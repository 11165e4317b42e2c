using System.IO;
using System.Linq;

namespace GalvoTra
{
    /// <summary>
    /// Loads pack files: each file holds one Pack element.
    /// </summary>
    public static class Loader
    {
        /// <summary>
        /// Loads the pack in the file at path.
        /// </summary>
        public static Pack GetPack(string path)
        {
            var pack = new Pack();
            pack.Load(new StringReader(File.ReadAllText(path)), "Pack");
            return pack;
        }

        /// <summary>
        /// Loads every pack file in the folder whose name matches the pattern (e.g. "SS_*.xml"),
        /// in name order.
        /// </summary>
        public static PackList GetPackList(string folder, string pattern)
        {
            return new PackList(Directory.GetFiles(folder, pattern).OrderBy(f => f).Select(GetPack));
        }
    }
}
