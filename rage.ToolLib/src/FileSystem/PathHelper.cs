using System;
using System.IO;

namespace rage.ToolLib.FileSystem
{
    /// <summary>
    /// Helper class which solves some issues with path manipulation
    /// </summary>
    public class PathHelper
    {
        /// <summary>Combines the path as such that the <see cref="Path"/> return the path as expected.</summary>
        /// <param name="path1">The first part of the path.</param>
        /// <param name="path2">The second part of the path.</param>
        /// <returns>Returns the combined path.</returns>
        public static String Combine(String path1, String path2)
        {
            // Path.Combine discards path1 when path2 is rooted, so the leading separators are
            // stripped to keep path1 as the base.
            if (System.IO.Path.IsPathRooted(path2))
            {
                // Separators of both kinds are removed in one pass, so a mixed run such as a slash
                // then a backslash leaves no rooted remainder.
                path2 = path2.TrimStart(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            }
            return System.IO.Path.Combine(path1, path2);
        }
    }
}
